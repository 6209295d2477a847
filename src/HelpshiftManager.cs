/*
 * Creates and installs the Helpshift SDK when the singleton initialises. OpenFAQ tags the current
 * user name and then shows the FAQ screen.
 */
using UnityEngine;

public class HelpshiftManager : MonoSingleton<HelpshiftManager>
{
    Helpshift.HelpshiftSdk help;

    void Awake()
    {
        InitializeSingleton(() => {

            help = Helpshift.HelpshiftSdk.getInstance();
            help.install();
        });
    }

    public void OpenFAQ()
    {
        if (help == null) return;

        help.setUserIdentifier(MonoSingletonWithCreate<PlayerContext>.GetInstance.UserName);
        help.showFAQs();
    }
}
