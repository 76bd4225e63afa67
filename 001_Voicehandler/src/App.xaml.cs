/*
 * Application class plus one helper that walks up an element's logical Parent chain and returns
 * the first ancestor whose exact runtime type is apType, or null.
 */
using System;
using System.Windows;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static object GetFirstParentOfType(FrameworkElement apElement, Type apType)
        {
            if (apElement.Parent == null) return null;
            else
            {
                // The type must match exactly, so a subclass of apType does not count, and the
                // walk stops with null at the first parent that is not a FrameworkElement.
                if (apElement.Parent.GetType() == apType) return apElement.Parent;
                else if (apElement.Parent is FrameworkElement) return GetFirstParentOfType(apElement.Parent as FrameworkElement, apType);
                else return null;
            }
        }
    }
}
