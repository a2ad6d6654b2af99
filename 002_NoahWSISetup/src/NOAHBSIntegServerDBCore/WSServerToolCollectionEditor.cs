using System.Windows.Forms;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// The settings collections' editor. A value changed in it is passed on through the static
	/// WSServerToolPropertyValueChanged event, so that the dialog that opened it sees the edit; no
	/// settings class here holds a collection, so only the event is needed.
	/// </summary>
	public class WSServerToolCollectionEditor
	{
		public static event PropertyValueChangedEventHandler WSServerToolPropertyValueChanged;
	}
}
