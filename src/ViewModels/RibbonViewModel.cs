/*
 * Keeps one shared instance that moves ribbon groups, declared as resources of user controls, into
 * the ribbon's selected tab while a control is visible and removes them when it is hidden.
 * Initialize stores the ribbon once. Attach then hooks each control's visibility changes and
 * applies the current state right away. Unloaded only unhooks the handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using HUDPClient.Helpers;
using Ribbon = System.Windows.Controls.Ribbon.Ribbon;
using UserControl = System.Windows.Controls.UserControl;

namespace HUDPClient.ViewModels
{
    public class RibbonViewModel
    {
        private Ribbon _ribbon;
        private static readonly Lazy<RibbonViewModel> Lazy = new Lazy<RibbonViewModel>(() => new RibbonViewModel());

        public static RibbonViewModel Instance => Lazy.Value;

        private RibbonViewModel()
        {
        }

        /// <summary>
        /// Must run before any visible control is attached, since adding a group reads this
        /// ribbon's selected tab.
        /// </summary>
        public void Initialize(Ribbon ribbon)
        {
            _ribbon = ribbon;
        }

        public void Attach(UserControl control)
        {
            control.IsVisibleChanged += Control_IsVisibleChanged;
            control.Unloaded += Control_Unloaded;
            UpdateRibbon(control);
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            var control = (UserControl) sender;
            control.IsVisibleChanged -= Control_IsVisibleChanged;
            control.Unloaded -= Control_Unloaded;
        }

        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateRibbon((UserControl) sender);
        }

        private void UpdateRibbon(UserControl control)
        {
            if (control.IsVisible)
            {
                // Resource keys are sorted as strings, so every key must be a string. Groups are
                // added in key order, and resources that are not groups are skipped.
                foreach (
                    RibbonGroup group in from s in control.Resources.Keys.Cast<string>().OrderBy(s => s) select control.FindResource(s) as RibbonGroup into g where g != null select g)
                {
                    Attach(@group);
                }
            }
            else
            {
                foreach (object value in control.Resources.Values)
                {
                    var group = value as RibbonGroup;
                    if (group != null) Detach(group);
                }
            }
        }

        /// <summary>
        /// A group with no parent is left alone; otherwise it is removed from whichever tab holds
        /// it now.
        /// </summary>
        private void Detach(RibbonGroup group)
        {
            ((RibbonTab) group.Parent)?.Items.Remove(group);
        }

        private void Attach(RibbonGroup group)
        {
            ((RibbonTab) _ribbon.SelectedItem).Items.Add(group);
        }
    }
}
