using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace NoahDatabaseCommon
{
	// Field mapping per locale, read from the mapping file.
	public class ClientFields
	{
		/// <summary>
		/// Never assigned here, so GetStrings returns null for an unmatched locale and callers must
		/// treat null as "no mapping".
		/// </summary>
		ClientFieldMappingConvertersConverterField[] m_DefaultStrings = null;
		ClientFieldMappingConvertersConverter[] m_Converters = null;

		public ClientFields()
		{
			LoadMapFile();
		}

		private void LoadMapFile()
		{
			StringBuilder sb = new StringBuilder();
			// Add full path to our file location
			sb.Append(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
			sb.Append(@"\ClientFieldMapping.xml");
			// Create the XmlSerializer and a file stream
			XmlSerializer xs = new XmlSerializer(typeof(ClientFieldMapping));        
			StreamReader sr = new StreamReader(sb.ToString());
			// Deserialize the contents of the file and free, also when it is malformed.
			ClientFieldMapping map;
			try { map = (ClientFieldMapping)xs.Deserialize(sr); }
			finally { sr.Close(); }

			// Only the first Converters element is read; a file without one fails here.
			m_Converters = map.Items[0].Converter;
		}

		public ClientFieldMappingConvertersConverterField[] GetStrings(int LCID)
		{
			foreach (ClientFieldMappingConvertersConverter converter in m_Converters)
			{
				// LCID is stored as text, so a missing or non-numeric attribute throws here rather
				// than being skipped.
				if (int.Parse(converter.LCID) == LCID)
				{
					return converter.Field;
				}
			}
			return m_DefaultStrings;
		}

	}
}
