/*
 * Carries the user being registered, their face record, and their position in the calling list,
 * between navigation views.
 */
using DAEIOBoard.BasicData;
using ZenreVio.Services.Facial.Safr.Models;

namespace ZenreVio.ControlsEventArgs;

public class UserFaceRegControlEventArgs : ControlEventArgs
{
	public UserFaceRegControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
	{
	}

	public BDUsersStatuses User { get; set; }
	/// <summary>
	/// Null counts as unregistered; the registration screen creates it after registering and clears
	/// it after unregistering.
	/// </summary>
	public Person FaceInfo { get; set; }
	public int CurrentUserIndexInList { get; set; }
}
