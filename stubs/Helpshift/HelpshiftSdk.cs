// Stand-in for the Helpshift Unity SDK: one instance that accepts the calls; no help desk is shown.
namespace Helpshift
{
    public class HelpshiftSdk
    {
        static HelpshiftSdk instance;
        string userIdentifier;

        public static HelpshiftSdk getInstance()
        {
            if (instance == null) instance = new HelpshiftSdk();
            return instance;
        }

        public void install() { }

        public void setUserIdentifier(string userIdentifier)
        {
            this.userIdentifier = userIdentifier;
        }

        public void showFAQs() { }
    }
}
