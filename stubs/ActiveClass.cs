// Stand-in for the activation library (ZenmeNex.EasyLinkMail.Active), not the real one: there is no
// activation server here, so it always refuses and records nothing.
using System.Windows.Forms;

namespace ZenmeNex.EasyLinkMail.Active
{
    public class ActiveClass
    {
        public static void ActiveProduct(string productDLL, string productEdition, string activeRegKey)
        {
            MessageBox.Show("The product could not be activated.", "Product Activation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static bool IsActived(string productEdition, string activeRegKey)
        {
            return false;
        }
    }
}
