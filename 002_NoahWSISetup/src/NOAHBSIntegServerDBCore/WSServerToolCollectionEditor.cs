using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Collection editor for settings collections. A value changed in the editor's property grid is
	/// passed on through the static WSServerToolPropertyValueChanged event, so that the dialog that
	/// opened the editor sees the edit.
	/// </summary>
	public class WSServerToolCollectionEditor : CollectionEditor
	{
		public static event PropertyValueChangedEventHandler WSServerToolPropertyValueChanged;

		public WSServerToolCollectionEditor(Type type)
			: base(type)
		{
		}

		protected override CollectionForm CreateCollectionForm()
		{
			CollectionForm collectionForm = base.CreateCollectionForm();
			HookPropertyGrids(collectionForm);
			return collectionForm;
		}

		private static void HookPropertyGrids(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				PropertyGrid propertyGrid = control as PropertyGrid;
				if (propertyGrid != null)
				{
					propertyGrid.PropertyValueChanged += OnPropertyValueChanged;
				}

				HookPropertyGrids(control);
			}
		}

		private static void OnPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			PropertyValueChangedEventHandler handler = WSServerToolPropertyValueChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
	}
}
