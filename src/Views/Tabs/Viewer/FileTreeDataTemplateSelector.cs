/*
 * Picks the tree item template by view-model type. Files get "FileTemplate", and both value and
 * object streams share "ValueStreamTemplate". Any other item, or a container that is not a
 * FrameworkElement, gets null.
 */
using System.Windows;
using System.Windows.Controls;
using HUDPClient.ViewModels.IO;

namespace HUDPClient.Views.Tabs.Viewer
{
    public class FileTreeDataTemplateSelector : DataTemplateSelector
    {
	    // Implements TemplateSelector of an item of HierarchicalDataTemplate 
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement feItem = container as FrameworkElement;

			if (feItem != null)
			{
				if (item is ProjFileViewModel)
				{
					return (DataTemplate)feItem.FindResource("FileTemplate");
				}

				if (item is ValueStreamViewModel || item is ObjectStreamViewModel)
				{
					return (DataTemplate)feItem.FindResource("ValueStreamTemplate");
				}
			}

			return null;
		}
    }
}
