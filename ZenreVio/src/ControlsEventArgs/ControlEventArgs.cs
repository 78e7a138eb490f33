using DAEIOBoard.BasicData;

namespace ZenreVio.ControlsEventArgs
{
    /// <summary>
    /// Navigation data for one screen: the view to show and the screen it was opened from. The
    /// parent chain gives the breadcrumb level (ItemIndex) and lets a screen ask which views it
    /// was opened under.
    /// </summary>
    public class ControlEventArgs
    {
        private string itemName;

        public ControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null)
        {
            View = view;
            ParentControlEventArgs = parentControlEventArgs;
        }

        public Views View { get; }

        public ControlEventArgs ParentControlEventArgs { get; }

        /// <summary>
        /// Breadcrumb caption. Until one is set it is the view's name as display text, so it is
        /// never null.
        /// </summary>
        public virtual string ItemName
        {
            get => itemName ?? View.ToString().GetText();
            set => itemName = value;
        }

        /// <summary>
        /// Breadcrumb level: 0 for a screen with no parent, otherwise one more than its parent.
        /// </summary>
        public int ItemIndex => ParentControlEventArgs == null ? 0 : ParentControlEventArgs.ItemIndex + 1;

        /// <summary>
        /// The view left when the breadcrumb went back to this screen; null when it was opened
        /// forward.
        /// </summary>
        public Views? NavigatedFrom { get; set; }

        /// <summary>
        /// Section the hardware settings screen opened under this one should expand.
        /// </summary>
        public HardwareSettingExpandedView CurrentHardwareSettingView { get; set; }

        public BreadCrumbSettings BreadCrumbSettings { get; } = new BreadCrumbSettings();

        /// <summary>
        /// Free text a screen leaves for the screens opened under it, such as a summary line.
        /// </summary>
        public string HelperInfo { get; set; }

        /// <summary>
        /// True when any screen above this one in the chain shows the given view; this screen's
        /// own view does not count.
        /// </summary>
        public bool HasParentView(Views view)
        {
            for (var parent = ParentControlEventArgs; parent != null; parent = parent.ParentControlEventArgs)
            {
                if (parent.View == view)
                    return true;
            }

            return false;
        }

        public bool HasParentViewOrMe(Views view)
        {
            return View == view || HasParentView(view);
        }

        /// <summary>
        /// The view name, so navigation traces show which screens were involved.
        /// </summary>
        public override string ToString()
        {
            return View.ToString();
        }
    }
}
