using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using HelperLibrary;

namespace ZenreVio
{
	/// <summary>
	/// Interaction logic for CustomSplashScreen.xaml
	/// </summary>
	public partial class CustomSplashScreen : DynamicSplashScreen
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the CustomSplashScreen class.
		/// </summary>
		public CustomSplashScreen()
		{
			InitializeComponent();
			double imgratio;
			if (SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight < spashScreen.Width / spashScreen.Height)
			{
				imgratio = (SystemParameters.PrimaryScreenWidth * 0.7) / spashScreen.Width;
			}
			else
			{
				imgratio = (SystemParameters.PrimaryScreenHeight * 0.7) / spashScreen.Height;
			}
			spashScreen.Width *= imgratio;
			spashScreen.Height *= imgratio;
		}

		#endregion Constructors

		#region Dependency Properties

		public static readonly DependencyProperty CopyrightTextProperty = DependencyProperty.Register("CopyrightText", typeof(string), typeof(CustomSplashScreen), new UIPropertyMetadata(null));

		public static readonly DependencyProperty VersionTextProperty = DependencyProperty.Register("VersionText", typeof(string), typeof(CustomSplashScreen), new UIPropertyMetadata(null));

		public static readonly DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageText", typeof(string), typeof(CustomSplashScreen), new UIPropertyMetadata(null, new PropertyChangedCallback(OnMessageTextChanged)));

		public static readonly DependencyProperty MessageColorProperty = DependencyProperty.Register("MessageColor", typeof(Brush), typeof(CustomSplashScreen), new UIPropertyMetadata(new SolidColorBrush(Colors.Black), new PropertyChangedCallback(OnMessageColorChanged)));

		#endregion Dependency Properties

		#region Event Raising

		/// <summary>
		/// Raises the CustomSplashScreen.MessageTextChanged event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		private void RaiseMessageTextChanged(EventArgs e)
		{
			EventHandler handler = this.MessageTextChanged;

			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Raises the CustomSplashScreen.MessageColorChanged event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		private void RaiseMessageColorChanged(EventArgs e)
		{
			EventHandler handler = this.MessageColorChanged;

			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Method to respond on the MessageTextChanged event.
		/// This method is called when the MessageText Dependency Property changes its value.
		/// </summary>
		/// <param name="d">MessageTextChanged Dependency Object</param>
		/// <param name="e">System.Windows.DependencyPropertyChangedEventArgs with the old and new values
		/// of the MessageText Dependency Property.</param>
		private static void OnMessageTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((CustomSplashScreen)d).RaiseMessageTextChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Methode zum Eingehen des MessageColorChanged Events.
		/// Diese Methode wird aufgerufen, wenn die MessageColor Dependency Property ihren Wert ändert.
		/// </summary>
		/// <param name="d">MessageColor Dependency Object</param>
		/// <param name="e">System.Windows.DependencyPropertyChangedEventArgs welches beim MessageColor die alten und neuen
		/// Werte enthält.</param>
		private static void OnMessageColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CustomSplashScreen objDynamicSplashScreen = (CustomSplashScreen)d;

			objDynamicSplashScreen.RaiseMessageColorChanged(EventArgs.Empty);
		}

		#endregion Event Raising

		#region Events

		/// <summary>
		/// Das MessageTextChanged wird ausgelöst, wenn die MessageText Dependency Property ihren Wert ändert.
		/// </summary>
		public event System.EventHandler MessageTextChanged;

		/// <summary>
		/// Das MessageColorChanged wird ausgelöst, wenn die MessageColor Dependency Property ihren Wert ändert.
		/// </summary>
		public event System.EventHandler MessageColorChanged;

		#endregion Events

		#region Properties
		/// <summary>
		/// Gets or sets the value of the CopyrightText dependency property.
		/// Warning: this is a dependency property.  To set the value in code, use SetValue.
		/// </summary>
		public string CopyrightText
		{
			get
			{
				return (string)this.GetValue(CopyrightTextProperty);
			}
			set
			{
				this.SetValue(CopyrightTextProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the VersionText dependency property.
		/// Warning: this is a dependency property.  To set the value in code, use SetValue.
		/// </summary>
		public string VersionText
		{
			get
			{
				return (string)this.GetValue(VersionTextProperty);
			}
			set
			{
				this.SetValue(VersionTextProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the MessageText dependency property.
		/// Warning: this is a dependency property.  To set the value in code, use SetValue.
		/// </summary>
		public string MessageText
		{
			get
			{
				return (string)this.GetValue(MessageTextProperty);
			}
			set
			{
				this.SetValue(MessageTextProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the MessageColor dependency property.
		/// Warning: this is a dependency property.  To set the value in code, use SetValue.
		/// </summary>
		public Brush MessageColor
		{
			get
			{
				return (Brush)this.GetValue(MessageColorProperty);
			}
			set
			{
				this.SetValue(MessageColorProperty, value);
			}
		}

		public void SetTextMessage(string message, Color? color = null)
		{
			try
			{
				if (this.Dispatcher.CheckAccess())
				{
					MessageText = message;
					if (color != null)
					{
						MessageColor = new SolidColorBrush((Color)color);
					}
					Trace.WriteLine(message);
				}
				else
				{
					Dispatcher.Invoke(() => SetTextMessage(message, color));
				}
			}
			catch (Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
			}
		}

		#endregion Properties
	}

	// Licensing
	public class Activation
	{
		static public EBInstaller.InstallationSession ISess = new EBInstaller.InstallationSession(EBInstaller.EBInterfaces.Camera);
		static public Version CurrVer = typeof(Activation).Assembly.GetName().Version;

		static public bool CheckActivation(string strRegistationCode, string strActivationCode)
		{
			string strDecodedActivationKey;
			bool blnActivated = true;

			strDecodedActivationKey = DecodeActivationCode(strActivationCode);
			try
			{
				if (strDecodedActivationKey.Substring(0, strDecodedActivationKey.IndexOf("|")).ToLower() == strRegistationCode.ToLower())
				{
					blnActivated = true;
				}
				else
				{
					blnActivated = false;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
				blnActivated = false;
			}
			return blnActivated;
		}

		static public string CreateActivationCode(string strRegistrationCode)
		{
			string strActivationCode = "";

			int intPosKeyDelivery;
			int intPosKeyContainer;
			string KeyContainer = "ACTIVATION_KEY_PLACEHOLDER";


			try
			{
				for (intPosKeyDelivery = 1; intPosKeyDelivery <= strRegistrationCode.Length; intPosKeyDelivery++)
				{
					intPosKeyContainer = intPosKeyDelivery % KeyContainer.Length;
					if (intPosKeyContainer == 0)
					{
						intPosKeyContainer = KeyContainer.Length;
					}
					strActivationCode += Convert.ToInt32(KeyContainer[intPosKeyContainer - 1] ^ strRegistrationCode[intPosKeyDelivery - 1]).ToString("0#");
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
				strActivationCode = "";
			}
			return strActivationCode;
		}

		static public string DecodeActivationCode(string strActivationCode)
		{
			string strDecodedActivationKey = "";

			int intPosKeyDelivery;
			int intPosKeyContainer;
			string KeyContainer = "ACTIVATION_KEY_PLACEHOLDER";

			for (intPosKeyDelivery = 1; intPosKeyDelivery <= strActivationCode.Length; intPosKeyDelivery += 2)
			{
				double Cont = intPosKeyDelivery / 2D;
				if (Math.Floor(Cont) + 0.5 <= Cont)
				{
					Cont = Math.Floor(Cont) + 1;
				}
				else
				{
					Cont = Math.Floor(Cont);
				}
				intPosKeyContainer = (int)(Math.Round(Cont) % KeyContainer.Length);
				if (intPosKeyContainer == 0)
				{
					intPosKeyContainer = KeyContainer.Length;
				}
				strDecodedActivationKey += ((char)((KeyContainer[intPosKeyContainer - 1] ^ Convert.ToInt32(strActivationCode.Substring(intPosKeyDelivery - 1, 2), 10)))).ToString();
			}
			return strDecodedActivationKey;
		}

		#region "Licensing Check"

		static public bool CheckRegisteredVersion()
		{
			return CheckRegisteredVersion(true, false);
		}

		static public bool CheckRegisteredVersion(bool showDialogs, bool skipValidation)
		{
			// try to validate the registration without throwing an exception
			if (!skipValidation)
			{
				try
				{
					EBInstaller.SoftwareActivation.ValidateRegistration(ISess, CurrVer, false);
					return true;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
					if (!showDialogs)
					{
						return false; // need to validate, otherwise we let the software crash with an exception error (file in use when installed)
					}
				}
			}

			// specify if license dialog should be shown or registration validation is executed
			if (showDialogs)
			{
				try
				{
					bool tempResult = true;
					Application.Current.Dispatcher.Invoke(() =>
					{
						var licDialog = new ZenreVio.Controls.ActivationFormUC(ISess, CurrVer);
						var wdw = new Window { Content = licDialog, Title = "License Activation", WindowState = WindowState.Maximized, WindowStyle = WindowStyle.None };
						wdw.ShowDialog();
						tempResult = licDialog.isValid;
					});
					return tempResult;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
					return false;
				}
			}
			else
			{
				if (skipValidation && !showDialogs)
				{
					return false;
				}
				return true;
			}
		}
		#endregion

	}// Licensing


}// ZenreVio
