using ZenreVio.Services.Facial.Safr.Models;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZenreVio.Controls.Facial
{
    /// <summary>
    /// Interaction logic for BoundingBox.xaml
    /// </summary>
    public partial class BoundingBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BoundingBox()
        {
            InitializeComponent();

            // The XAML binds to this control's own properties, so it is its own data context.
            DataContext = this;
        }

        /// <summary>
        /// Shows the bounding box for an identified face
        /// </summary>
        public void Show(IdentifiedFace face, double canvasWidth, double canvasHeight, bool showName = true)
        {
            if (face == null) {
                Visibility = Visibility.Hidden;
                return;
            }
            Visibility = Visibility.Visible;

            // A face counts as recognised only when it has a person id and belongs to this board's
            // organisation; any other face gets the black frame.
            FaceRecognized = face.PersonId != null && face.OrganizationSys == DAEIOBoard.DASettings.OrganizationSys;
            PersonName = showName ? face.Name : null;

            // Determine the bounding box size, based on the long dimension of the face
            BoundingBoxSize = face.RelativeHeight * canvasHeight > face.RelativeWidth * canvasWidth ? face.RelativeHeight * canvasHeight : face.RelativeWidth * canvasWidth;
            // The square is 90% of the long side of the face, scaled by the canvas.
            BoundingBoxSize = BoundingBoxSize * 0.9;

            // Position the bounding box on top of the identified face
            Thickness margin = Margin;
            // Centres the square on the face: half the extra size is taken off the offset. With a
            // canvas 1000 wide, width 0.1 and size 150, the left edge moves 0.025 left.
            margin.Left = canvasWidth * (face.OffsetX - (BoundingBoxSize - face.RelativeWidth * canvasWidth) / canvasWidth / 2);
            margin.Top = canvasHeight * (face.OffsetY - (BoundingBoxSize - face.RelativeHeight * canvasHeight) / canvasHeight / 2);
            Margin = margin;

            // The label font is 12% of the box size, kept between 14 and 26; a 150 box gives 18.
            NameLabelFontSize = 0.12 * BoundingBoxSize;
            if (NameLabelFontSize < 14) {
                NameLabelFontSize = 14;
            } else if (NameLabelFontSize > 26) {
                NameLabelFontSize = 26;
            }

            // An empty name tells the bindings that every property may have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Show sets these and then raises PropertyChanged, so the bindings read the new values.
        /// </summary>
        public bool FaceRecognized { get; set; }

        public string PersonName { get; set; }

        public double BoundingBoxSize { get; set; }

        public string BoundingBoxFrame { get { return "/Images/Facial/" + (FaceRecognized ? "face-id-frame-green.png" : "face-id-frame-black.png"); } }

        public double NameLabelFontSize { get; set; }

        public string NameLabelBackground { 
            get {
                if(!FaceRecognized) { return "Black";  }
                return "#6BB030";
            } 
        }

    }
}
