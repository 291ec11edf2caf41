/*
 * Sets the part size on a realizer pane from a fixed list of scale steps and forwards add-all,
 * remove-all and color-split button presses to that pane. Awake looks up the pane on
 * realizerPaneGO, and Start and every button method depend on that lookup having succeeded. While
 * the bar is enabled it keeps oldMakeButton hidden, and it shows the button again when disabled.
 * Subclasses can extend Start, Update, OnEnable and OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusBar : MonoBehaviour
{
	[SerializeField]
	protected GameObject minusButtonGO;
	[SerializeField]
	protected Button minusButton;
	
	[SerializeField]
	protected GameObject plusbuttonGO;
	[SerializeField]
	protected Button plusButton;
	
	[SerializeField]
	protected GameObject percentGO;
	[SerializeField]
	protected Text percentText;
	
	[SerializeField]
	protected GameObject makeRealButtonGO;
	[SerializeField]
	protected Button makeRealButton;
	
	[SerializeField]
	protected GameObject colorSeparateGO;
	[SerializeField]
	protected Button colorSeparateButton;
	
	[SerializeField]
	protected GameObject addAllButtonGO;
	[SerializeField]
	protected Button addAllButton;
	
	[SerializeField]
	protected GameObject removeallButtonGO;
	[SerializeField]
	protected Button removeAllButton;

	[SerializeField]
	protected IRealizerPane realizerPane;
	[SerializeField]
	protected GameObject realizerPaneGO;

	[SerializeField]
	protected Text sizeText;
	[SerializeField]
	protected Text curlyBrace;

	[SerializeField]
	protected GameObject oldMakeButton;

	[SerializeField]
	protected CanvasScaler scaler;
	
	/// <summary>
	/// Steps run from 0.5 to 3 in 0.25 increments. currentIndex selects one step and is itself what
	/// the pane receives, so the pane gets the index rather than the factor.
	/// </summary>
	protected readonly double[] Percentages = new double[] { 0.5, 0.75, 1, 1.25, 1.5, 1.75, 2, 2.25, 2.5, 2.75, 3 };
	protected int currentIndex = 2;


	public virtual void Start ()
	{
		// Index 2 is the 1.0 entry, so the bar starts at 100%.
		currentIndex = 2;
		SetPercentages ();
		CalculateAndSetSize ();
	}
	
	public virtual void Update ()
	{
		// This runs every frame, so the old button is hidden again within one frame if anything
		// reactivates it while this bar is enabled.
		if (oldMakeButton.activeSelf)
			oldMakeButton.SetActive (false);
	}
	
	public virtual void OnEnable ()
	{
		oldMakeButton.SetActive (false);
	}
	
	public virtual void OnDisable ()
	{
		oldMakeButton.SetActive (true);
	}
	

	public void Awake ()
	{
		// The component is found by its type name and cast to the interface. If it is missing, the
		// exception is thrown at load time, before any button can use the null pane.
		realizerPane = realizerPaneGO.GetComponent ("RealizerPane") as IRealizerPane;
		if (realizerPane == null)
			throw new System.Exception ("Could not get RealizerPane reference.");

	}
	
	private void SetPercentages ()
	{
		// For example, index 3 gives 1.25 * 100, shown as "125%".
		percentText.text = (Percentages [currentIndex] * 100) + "%";
		realizerPane.SetPartSize (currentIndex);
	}
	
	private void CalculateAndSetSize ()
	{

	}

	#region PUBLIC BUTTON FUNCTIONS
	public void IncreasePercent ()
	{
		// Stops at index 10 (300%), so further presses change nothing.
		if (currentIndex == Percentages.Length - 1)
			return;

		currentIndex++;
		SetPercentages ();
		CalculateAndSetSize ();
	}
	
	public void DecreasePercent ()
	{
		// Stops at index 0 (50%).
		if (currentIndex == 0)
			return;

		currentIndex--;
		SetPercentages ();
		CalculateAndSetSize ();
	}
	
	public void AddAllParts ()
	{
		realizerPane.ToggleAllOrNoParts (false);
	}
	
	public void RemoveAllParts ()
	{
		realizerPane.ToggleAllOrNoParts (true);
	}
	
	/// <summary>
	/// Starts true, so the first toggle sends false to the pane.
	/// </summary>
	bool isSeparated = true;
	public void ToggleColorSeparation ()
	{
		isSeparated = !isSeparated;
		realizerPane.SetSplitByColor (isSeparated);
	}
	#endregion PUBLIC BUTTON FUNCTIONS
}
