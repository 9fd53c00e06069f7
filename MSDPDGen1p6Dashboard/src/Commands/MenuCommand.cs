/*
 * Defines a routed UI command that also carries tooltip text and a menu icon, so a menu item bound
 * to it can show both next to the command's text. The icon is loaded once, in the first
 * constructor, from an application resource stream. The second constructor chains to the first and
 * then adds a keyboard shortcut to the command's input gestures.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows;

namespace MSDPDGen1p6Dashboard.Commands
{
    public class MenuCommand : RoutedUICommand
    {
        private BitmapSource _imageSource;
        private string _toolTipText;
        
        #region Constructors and Interface

        public MenuCommand(String menuText, String toolTipText, String imageURI, String name, Type ownerType)
            : base(menuText, name, ownerType)
        {
            _toolTipText = toolTipText;

            if (!String.IsNullOrEmpty(imageURI))
            {
                Uri iconURI;
                
                // A string containing the pack scheme is parsed as an absolute URI, and anything
                // else is resolved as a relative resource URI. A null or empty string skips
                // loading, so ImageSource stays null.
                if (imageURI.Contains("pack://"))
                {
                    iconURI = new Uri(imageURI);
                }
                else
                {
                    iconURI = new Uri(imageURI, UriKind.Relative);
                }

                ImageSource = BitmapFrame.Create(Application.GetResourceStream(iconURI).Stream);
            }
        }

        public MenuCommand(String menuText, String toolTipText, String imageURI, String name, Type ownerType, Key key, ModifierKeys modifiers)
            : this(menuText, toolTipText, imageURI, name, ownerType)
        {
            InputGestures.Add(new KeyGesture(key, modifiers));
        }

        #endregion

        #region Properties

        public BitmapSource ImageSource { get { return _imageSource; } set { _imageSource = value; } }
        public string ToolTipText { get { return _toolTipText; } set { _toolTipText = value; } }

        #endregion
    }
}
