/*
 * Sets up and handles a scan intro menu. It shows the ticket count and enables the ticket button
 * only when the count is above zero. Scanning starts the scanner directly, or first opens the QR
 * tutorial popup if that tutorial is unseen.
 */
using UnityEngine;

public class CodeScanIntroMenu : MonoBehaviour {

    public TextMesh ticketDisplay;
    public GUIButton useTicketButton;

    void Start()
    {
        ticketDisplay.text = AccountManager.Instance.Tickets.ToString();
        if(AccountManager.Instance.Tickets > 0){
            useTicketButton.enable();
        }else{
            useTicketButton.disable();
        }
    }

    void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_close":

                break;
            case "btn_scan":
                if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.QR_TUTORIAL))
                {
                    ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/QRTutorialPopup");
                }
                else
                {
                    QRManager.Instance.StartScanner();
                }
                break;
            case "btn_ticket":
                ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/spinit_menu");
                break;
        }

        // Reached for every button, including `btn_close` and unknown names, so any click closes
        // this menu.
        Destroy(gameObject);
    }
}
