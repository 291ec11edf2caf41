/*
 * Extends the status bar with a price display and a color drawer. Start runs the base setup and
 * shows a price based on the pane's total volume. It then finds the GUI controller and drawer
 * components by name, throwing if either is missing, and opens every drawer. While enabled, part
 * removal on the pane is disabled and the price is refreshed.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusBarRemote : StatusBar
{
	[SerializeField]
	private Text priceTextField;

	[SerializeField]
	private GameObject drawerRootGO;

	[SerializeField]
	private GameObject guiControllerGO;
	private IGUIController guiController;

	[SerializeField]
	private GameObject colorDrawerGO;
	private IDrawerRoot drawer;

	public double startupCost = 5;
	public double dollarsPerCubicCentimeter = 0.5;

	public override void Start ()
	{
		base.Start ();

		priceTextField.text = "$20";
		CalculateAndSetPrize ();

		guiController = guiControllerGO.GetComponent ("GUIController") as IGUIController;
		if (guiController == null)
			throw new System.Exception ("Could not get GUIController reference.");

		drawer = colorDrawerGO.GetComponent ("ColorDrawerRoot") as IDrawerRoot;
		if (drawer == null)
			throw new System.Exception ("Could not get ColorDrawerRoot reference.");

		drawer.OpenAll ();
	}
	
	public override void OnEnable ()
	{
		base.OnEnable ();
		// Set on every enable and cleared again in OnDisable.
		realizerPane.DisablePartRemoval = true;
		CalculateAndSetPrize ();
	}
	
	public override void OnDisable ()
	{
		base.OnDisable ();
		realizerPane.DisablePartRemoval = false;
	}

	public void FireupRemoteWhatever ()
	{
		Debug.Log ("void FireupRemoteWhatever()");
		drawer.OpenIndicies (new int[]{ 0, 1 }, false);
		drawer.OpenAll ();
		drawer.FadeIn ();
		drawer.MaxOpen ();
		drawer.ReOpen ();
	}

	public void CalculateAndSetPrize ()
	{
		// With the default rates and a TotalVolume of 10: (5 + 10 * 0.5) * 1.1815 = 11.815. The
		// result is not rounded, so it is shown as "$11.815".
		double price = (startupCost + realizerPane.TotalVolume * dollarsPerCubicCentimeter) * 1.1815;
		priceTextField.text = "$" + price;
	}
}
