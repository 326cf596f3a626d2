using UnityEngine;
using Xunit;

// Scanning a QR code from the city HUD: the intro menu, the first scan's tutorial, the phone's scanner and the result
// screens QRManager shows one after another.
public class QRTests
{
	// The phone's scanner answers as it does, with a message to the object CodeScannerLauncher.
	static void Scan(Device device, string text)
	{
		GameObject.Find("CodeScannerLauncher").SendMessage("onScannerMessage", text);
		device.Run(0.3f);
	}

	[Fact]
	public void TwoNewCodesAddTheirTicketsAndShowTheirSuccessScreensInTurn()
	{
		using (Device device = Scenes.InCity())
		{
			OptionsTests.Tap(HUD.Instance, "btn_scanQRcode");
			device.Run(0.2f);
			CodeScanIntroMenu intro = (CodeScanIntroMenu)Object.FindObjectOfType(typeof(CodeScanIntroMenu));
			Assert.Equal(AccountManager.Instance.Tickets.ToString(), intro.ticketDisplay.text);
			OptionsTests.Tap(intro, "btn_scan");
			device.Run(0.2f);
			// The first scan shows the tutorial; a tap on it opens the phone's scanner.
			GameObject.Find("QRTutorialPopup").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			Assert.Null(GameObject.Find("QRTutorialPopup"));
			Assert.True(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.QR_TUTORIAL));

			int tickets = AccountManager.Instance.Tickets;
			Scan(device, "QR-BANK-0001");
			Scan(device, "QR-MAYHEM-GOLD");
			Assert.Equal(tickets + 1 + 3, AccountManager.Instance.Tickets);
			CodeScannedSuccesfullyMenu success = (CodeScannedSuccesfullyMenu)Object.FindObjectOfType(typeof(CodeScannedSuccesfullyMenu));
			Assert.Equal("City Collection 1 Tickets Awarded", success.newTextToDisplayTextProcessor.Text);
			OptionsTests.Tap(success, "btn_close");
			device.Run(0.3f);
			success = (CodeScannedSuccesfullyMenu)Object.FindObjectOfType(typeof(CodeScannedSuccesfullyMenu));
			Assert.Equal("Golden Collection 3 Tickets Awarded", success.newTextToDisplayTextProcessor.Text);
		}
	}

	// A code scanned before adds nothing and shows the already-scanned screen; an unknown one adds nothing and shows the
	// failed screen, but not over a better result; a new code replaces a failed screen at once.
	[Fact]
	public void AScannedOrUnknownCodeAddsNoTicketsAndABetterResultComesFirst()
	{
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			Scan(device, "QR-BANK-0001");
			OptionsTests.Tap(GameObject.Find("CodeScannedSuccesfullyMenu").transform, "btn_close");
			int tickets = AccountManager.Instance.Tickets;

			Scan(device, "QR-BANK-0001");
			Scan(device, "QR-UNKNOWN");
			Assert.NotNull(GameObject.Find("CodeAlreadyScannedMenu"));
			Assert.Null(GameObject.Find("CodeFailedToScanMenu"));
			OptionsTests.Tap(GameObject.Find("CodeAlreadyScannedMenu").transform, "btn_close");
			device.Run(0.3f);
			Assert.Null(GameObject.Find("CodeFailedToScanMenu"));

			Scan(device, "QR-UNKNOWN");
			Assert.NotNull(GameObject.Find("CodeFailedToScanMenu"));
			Assert.Equal(tickets, AccountManager.Instance.Tickets);

			// A code read from a link: the text after its '='.
			Scan(device, "http://127.0.0.1/scan?code=QR-POLICE-0001");
			Assert.Null(GameObject.Find("CodeFailedToScanMenu"));
			Assert.NotNull(GameObject.Find("CodeScannedSuccesfullyMenu"));
			Assert.Equal(tickets + 1, AccountManager.Instance.Tickets);
		}
	}
}
