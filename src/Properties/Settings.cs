using System.Configuration;

namespace EasyMailTrimmerOLAddin.Properties
{
    /// <summary>
    /// What the activation library is told: the product file, its edition and its registry key.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = new Settings();

        [ApplicationScopedSetting, DefaultSettingValue("EasyMailTrimmerOLAddin.dll")]
        public string productDLL { get { return (string)this["productDLL"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("EasyMailTrimmer Standard")]
        public string productEdition { get { return (string)this["productEdition"]; } }

        [ApplicationScopedSetting, DefaultSettingValue(@"Software\KM Sciences\EasyMailTrimmer\Activation")]
        public string activeRegKey { get { return (string)this["activeRegKey"]; } }
    }
}
