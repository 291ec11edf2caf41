using UnityEngine;

public partial class DrawerRoot {
	
	/// <summary>
	/// Read by Start and Update every frame. None leaves the drawer where it was placed.
	/// </summary>
	[SerializeField]
	private AnchorPosition anchor;	//screen corner the drawer is pinned to
}
