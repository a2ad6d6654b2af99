using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Privevex.Utility {
	/// <summary>
	/// Settings kept in an XML file: a key such as "EQATEC\Version" is the element path
	/// &lt;EQATEC&gt;&lt;Version Type="Int32"&gt;3&lt;/Version&gt;&lt;/EQATEC&gt;, and each value keeps its type
	/// (int, bool, string, DateTime). The file is read and written while holding the named mutex.
	/// </summary>
	public class SettingsCollection {
		/// <summary>
		/// A key part cannot hold this character, since Save splits keys on it.
		/// </summary>
		const char Separator = '\\';
		readonly string FilePath;
		readonly string MutexName;
		readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public SettingsCollection(string filePath, string mutexName) {
			FilePath = filePath;
			MutexName = mutexName;
			Locked(() => {
				// A missing file gives an empty collection; reading under the mutex keeps a
				// concurrent Save from being read half-written.
				if ( File.Exists(FilePath) ) Read(XDocument.Load(FilePath).Root, "");
			});
		}

		public object this[string key] {
			// Throws KeyNotFoundException for an unknown key. Changes stay in memory until Save.
			get { return Values[key]; }
			set { Values[key] = value; }
		}

		public bool KeyExists(string key) {
			return Values.ContainsKey(key);
		}

		public void Remove(string key) {
			Values.Remove(key);
		}

		/// <summary>
		/// Every key with its value, the key's parts joined by the separator.
		/// </summary>
		public Dictionary<string, object> EnumerateKeys(string separator) {
			Dictionary<string, object> keys = new Dictionary<string, object>();
			foreach ( KeyValuePair<string, object> kv in Values ) keys[kv.Key.Replace(Separator.ToString(), separator)] = kv.Value;
			return keys;
		}

		public void Save() {
			XElement root = new XElement("Settings");
			foreach ( KeyValuePair<string, object> kv in Values ) {
				XElement e = root;
				foreach ( string part in kv.Key.Split(Separator) ) {
					// Any key part becomes a valid element name here, and Read turns it back with
					// DecodeName.
					string name = XmlConvert.EncodeLocalName(part);
					XElement child = e.Element(name);
					// An element that already holds a value is never reused as a parent; a sibling
					// of the same name is added instead.
					if ( child == null || child.Attribute("Type") != null ) e.Add(child = new XElement(name));
					e = child;
				}
				// Only the short type name is stored. Read rebuilds it as "System." + name, so
				// only System types that Convert.ChangeType handles come back.
				e.SetAttributeValue("Type", kv.Value.GetType().Name);
				// Round-trip dates and the invariant culture make the file read back the same on
				// any machine culture.
				e.Value = kv.Value is DateTime ? XmlConvert.ToString((DateTime) kv.Value, XmlDateTimeSerializationMode.RoundtripKind) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
			}
			Locked(() => {
				// XDocument.Save does not create missing folders.
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				new XDocument(root).Save(FilePath);
			});
		}

		void Read(XElement parent, string prefix) {
			foreach ( XElement e in parent.Elements() ) {
				string key = prefix + XmlConvert.DecodeName(e.Name.LocalName);
				string type = (string) e.Attribute("Type");
				// An element without Type is a group, and its children's keys get its key plus the
				// separator as prefix.
				if ( type == null )
					Read(e, key + Separator);
				else if ( type == typeof(DateTime).Name )
					Values[key] = XmlConvert.ToDateTime(e.Value, XmlDateTimeSerializationMode.RoundtripKind);
				else
					Values[key] = Convert.ChangeType(e.Value, Type.GetType("System." + type, true), CultureInfo.InvariantCulture);
			}
		}

		void Locked(Action action) {
			using ( Mutex m = new Mutex(false, MutexName) ) {
				m.WaitOne();
				try {
					action();
				} finally {
					m.ReleaseMutex();
				}
			}
		}
	}
}
