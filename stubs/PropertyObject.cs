// Stand-in for the host engine's API: PropertyObject (a typed tree with dotted lookups and
// attributes), RunTimeVariables, and PropertyObjectFile (the tree saved as XML).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace NationalInstruments.TestStand.Interop.API
{
	/// <summary>
	/// A container (named children in order) or a leaf holding a bool, long, double or string.
	/// Options: 0 = the path must exist, 1 (PropOption_InsertIfMissing) = create what is missing.
	/// </summary>
	[Serializable]
	public class PropertyObject
	{
		/// <summary>
		/// This stub has only containers and four scalar kinds; the TestStand engine's property
		/// objects can also hold arrays, object references and named types, and none of these can
		/// be stored or read here.
		/// </summary>
		internal enum Kind { Container, Boolean, Integer64, Number, String }

		[Serializable]
		internal class Entry
		{
			public string Name;
			public PropertyObject Value;
		}

		internal Kind mKind;
		internal object mValue;
		internal List<Entry> mChildren;
		internal PropertyObject mAttributes;

		public PropertyObject() { mKind = Kind.Container; }

		internal PropertyObject(Kind kind, object value)
		{
			mKind = kind;
			mValue = value;
		}

		// ---- lookups ----

		public bool Exists(string lookupString, int options)
		{
			return Find(lookupString, false, Kind.Container) != null;
		}

		public bool GetValBoolean(string lookupString, int options) { return (bool)GetLeaf(lookupString, options, Kind.Boolean).mValue; }
		public string GetValString(string lookupString, int options) { return (string)GetLeaf(lookupString, options, Kind.String).mValue; }

		public long GetValInteger64(string lookupString, int options)
		{
			PropertyObject leaf = GetLeaf(lookupString, options, Kind.Integer64);
			return leaf.mKind == Kind.Number ? (long)(double)leaf.mValue : (long)leaf.mValue;
		}

		public double GetValNumber(string lookupString, int options)
		{
			PropertyObject leaf = GetLeaf(lookupString, options, Kind.Number);
			return leaf.mKind == Kind.Integer64 ? (double)(long)leaf.mValue : (double)leaf.mValue;
		}

		public void SetValBoolean(string lookupString, int options, bool value) { SetLeaf(lookupString, options, Kind.Boolean, value); }
		public void SetValInteger64(string lookupString, int options, long value) { SetLeaf(lookupString, options, Kind.Integer64, value); }
		public void SetValString(string lookupString, int options, string value) { SetLeaf(lookupString, options, Kind.String, value ?? ""); }
		/// <summary>Host-side: stores a double.</summary>
		public void SetValNumber(string lookupString, int options, double value) { SetLeaf(lookupString, options, Kind.Number, value); }

		public PropertyObject GetPropertyObject(string lookupString, int options)
		{
			PropertyObject node = Find(lookupString, options == 1, Kind.Container);
			if (node == null)
				throw MissingProperty(lookupString);
			return node;
		}

		public void SetPropertyObject(string lookupString, int options, PropertyObject value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			string parentPath, name;
			SplitLast(lookupString, out parentPath, out name);
			PropertyObject parent = Find(parentPath, options == 1, Kind.Container);
			Entry entry = parent != null ? parent.FindEntry(name) : null;
			if (entry != null)
				entry.Value = value;
			else if (parent != null && options == 1)
				parent.AddChild(name, value);
			else
				throw MissingProperty(lookupString);
		}

		public bool HasAttributes { get { return mAttributes != null && mAttributes.NumChildren > 0; } }

		/// <summary>Created on first use.</summary>
		public PropertyObject Attributes
		{
			get
			{
				if (mAttributes == null)
					mAttributes = new PropertyObject();
				return mAttributes;
			}
		}

		// ---- internals ----

		internal int NumChildren { get { return mChildren == null ? 0 : mChildren.Count; } }
		internal Entry GetChild(int index) { return mChildren[index]; }

		internal void AddChild(string name, PropertyObject value)
		{
			if (mChildren == null)
				mChildren = new List<Entry>();
			mChildren.Add(new Entry { Name = name, Value = value });
		}

		internal PropertyObject Clone()
		{
			var copy = new PropertyObject(mKind, mValue);
			if (mChildren != null)
				foreach (Entry entry in mChildren)
					copy.AddChild(entry.Name, entry.Value.Clone());
			if (mAttributes != null)
				copy.mAttributes = mAttributes.Clone();
			return copy;
		}

		Entry FindEntry(string name)
		{
			if (mChildren != null)
				foreach (Entry entry in mChildren)
					if (entry.Name == name)
						return entry;
			return null;
		}

		/// <summary>Walks a dotted path; with insert, missing nodes are created (containers on the
		/// way, the last one of leafKind).</summary>
		PropertyObject Find(string path, bool insert, Kind leafKind)
		{
			if (string.IsNullOrEmpty(path))
				return this;
			string[] names = path.Split('.');
			PropertyObject node = this;
			for (int i = 0; i < names.Length; i++)
			{
				Entry entry = node.FindEntry(names[i]);
				if (entry == null)
				{
					if (!insert)
						return null;
					bool last = i == names.Length - 1;
					var created = last && leafKind != Kind.Container ? new PropertyObject(leafKind, DefaultValue(leafKind)) : new PropertyObject();
					node.AddChild(names[i], created);
					node = created;
				}
				else
					node = entry.Value;
			}
			return node;
		}

		PropertyObject GetLeaf(string path, int options, Kind kind)
		{
			PropertyObject node = Find(path, options == 1, kind);
			if (node == null)
				throw MissingProperty(path);
			bool numeric = kind == Kind.Integer64 || kind == Kind.Number;
			bool nodeNumeric = node.mKind == Kind.Integer64 || node.mKind == Kind.Number;
			if (node.mKind != kind && !(numeric && nodeNumeric))
				throw new InvalidOperationException("Property '" + path + "' is " + node.mKind + ", not " + kind + ".");
			return node;
		}

		void SetLeaf(string path, int options, Kind kind, object value)
		{
			PropertyObject node = Find(path, options == 1, kind);
			if (node == null)
				throw MissingProperty(path);
			// Setting a value of another kind here rewrites the node's kind on the spot, so a
			// number can become a string and a container can become a leaf that keeps its
			// children. The TestStand engine instead reports a type mismatch when the value does
			// not fit the existing property.
			node.mKind = kind;
			node.mValue = value;
		}

		static object DefaultValue(Kind kind)
		{
			switch (kind)
			{
				case Kind.Boolean: return false;
				case Kind.Integer64: return 0L;
				case Kind.Number: return 0.0;
				case Kind.String: return "";
				default: return null;
			}
		}

		static void SplitLast(string path, out string parentPath, out string name)
		{
			int dot = path.LastIndexOf('.');
			parentPath = dot < 0 ? "" : path.Substring(0, dot);
			name = dot < 0 ? path : path.Substring(dot + 1);
		}

		static Exception MissingProperty(string path)
		{
			return new ArgumentException("Unknown property '" + path + "'.");
		}
	}

	[Serializable]
	public class RunTimeVariables : PropertyObject
	{
	}

	/// <summary>
	/// Data is written to Path as XML: every node is a &lt;Prop name=".." type=".."&gt; element,
	/// string values are element text (escaped with esc="1" when XML cannot hold them), numbers use
	/// the invariant culture, doubles round-trip exactly.
	/// </summary>
	[Serializable]
	public class PropertyObjectFile
	{
		const string RootElement = "PropertyObjectFile";
		const string FormatName = "EngineStandIn/1";

		public PropertyObjectFile() { Data = new PropertyObject(); }

		public PropertyObject Data { get; private set; }
		public string Path { get; set; }
		public FileWritingFormats FileWritingFormat { get; set; }

		/// <summary>
		/// The format argument and FileWritingFormat are ignored in this stub: it always writes its
		/// own XML layout. The TestStand engine writes the binary, INI or XML format that
		/// FileWritingFormat chooses, and those files cannot be read back by ReadFile here.
		/// </summary>
		public void WriteFile(WriteFileFormat format)
		{
			var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, Encoding = new UTF8Encoding(false) };
			using (XmlWriter writer = XmlWriter.Create(Path, settings))
			{
				writer.WriteStartElement(RootElement);
				writer.WriteAttributeString("format", FormatName);
				writer.WriteStartElement("Data");
				WriteContents(writer, Data);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}

		/// <summary>Replaces Data. False when the file is not a property object file; IO and XML errors throw.</summary>
		public bool ReadFile(TypeConflictHandlerTypes handler)
		{
			// The handler argument is ignored in this stub, which has no named types that could
			// conflict. The TestStand engine uses it to settle type definitions in the file that
			// clash with types already loaded.
			var settings = new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true };
			using (XmlReader reader = XmlReader.Create(Path, settings))
			{
				reader.MoveToContent();
				if (reader.NodeType != XmlNodeType.Element || reader.LocalName != RootElement)
					return false;
				var data = new PropertyObject();
				if (!reader.IsEmptyElement)
				{
					reader.Read();
					while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
					{
						if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Data")
							ReadContents(reader, data);
						else if (reader.NodeType == XmlNodeType.Element)
							reader.Skip();
						else
							reader.Read();
					}
				}
				Data = data;
				return true;
			}
		}

		static void WriteContents(XmlWriter writer, PropertyObject node)
		{
			if (node.HasAttributes)
			{
				writer.WriteStartElement("Attributes");
				WriteContents(writer, node.mAttributes);
				writer.WriteEndElement();
			}
			for (int i = 0; i < node.NumChildren; i++)
			{
				PropertyObject.Entry entry = node.GetChild(i);
				WriteNode(writer, entry.Name, entry.Value);
			}
		}

		static void WriteNode(XmlWriter writer, string name, PropertyObject node)
		{
			writer.WriteStartElement("Prop");
			writer.WriteAttributeString("name", name);
			writer.WriteAttributeString("type", node.mKind.ToString());
			if (node.mKind == PropertyObject.Kind.Container)
				WriteContents(writer, node);
			else if (node.HasAttributes)
			{
				writer.WriteAttributeString("attrs", "1");
				writer.WriteStartElement("Attributes");
				WriteContents(writer, node.mAttributes);
				writer.WriteEndElement();
				writer.WriteStartElement("Value");
				WriteValue(writer, node);
				writer.WriteEndElement();
			}
			else
				WriteValue(writer, node);
			writer.WriteEndElement();
		}

		static void WriteValue(XmlWriter writer, PropertyObject node)
		{
			switch (node.mKind)
			{
				case PropertyObject.Kind.Boolean:
					writer.WriteString((bool)node.mValue ? "True" : "False");
					break;
				case PropertyObject.Kind.Integer64:
					writer.WriteString(((long)node.mValue).ToString(CultureInfo.InvariantCulture));
					break;
				case PropertyObject.Kind.Number:
					double d = (double)node.mValue;
					string text = d.ToString("R", CultureInfo.InvariantCulture);
					if (!double.Parse(text, CultureInfo.InvariantCulture).Equals(d))
						text = d.ToString("G17", CultureInfo.InvariantCulture);
					writer.WriteString(text);
					break;
				case PropertyObject.Kind.String:
					string s = (string)node.mValue;
					if (NeedsEscape(s))
					{
						writer.WriteAttributeString("esc", "1");
						s = new EngineUtility().Escape(s, 0);
					}
					writer.WriteString(s);
					break;
			}
		}

		/// <summary>Characters XML text cannot carry unchanged (tab and newline can).</summary>
		static bool NeedsEscape(string s)
		{
			if (s.Length > 0 && s.Trim().Length == 0)
				return true;
			foreach (char c in s)
				if ((c < 0x20 && c != '\t' && c != '\n') || char.IsSurrogate(c) || c == '\uFFFE' || c == '\uFFFF')
					return true;
			return false;
		}

		/// <summary>Reader on the start of a container element (Data, Attributes or a container Prop);
		/// leaves it after the end element.</summary>
		static void ReadContents(XmlReader reader, PropertyObject into)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.Read();
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.EOF)
					throw new XmlException("Unexpected end of file.");
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}
				if (reader.LocalName == "Attributes")
				{
					ReadContents(reader, into.Attributes);
					continue;
				}
				string name = reader.GetAttribute("name");
				PropertyObject.Kind kind = (PropertyObject.Kind)Enum.Parse(typeof(PropertyObject.Kind), reader.GetAttribute("type"));
				PropertyObject node;
				if (kind == PropertyObject.Kind.Container)
				{
					node = new PropertyObject();
					ReadContents(reader, node);
				}
				else
					node = ReadLeaf(reader, kind);
				into.AddChild(name, node);
			}
			reader.Read();
		}

		static PropertyObject ReadLeaf(XmlReader reader, PropertyObject.Kind kind)
		{
			if (reader.GetAttribute("attrs") != "1")
			{
				bool escaped = reader.GetAttribute("esc") == "1";
				return new PropertyObject(kind, ParseValue(kind, reader.ReadElementContentAsString(), escaped));
			}

			// A leaf with attributes holds <Attributes> and <Value> elements.
			var node = new PropertyObject(kind, null);
			reader.Read();
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.EOF)
					throw new XmlException("Unexpected end of file.");
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Attributes")
					ReadContents(reader, node.Attributes);
				else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Value")
				{
					bool escaped = reader.GetAttribute("esc") == "1";
					node.mValue = ParseValue(kind, reader.ReadElementContentAsString(), escaped);
				}
				else
					reader.Read();
			}
			reader.Read();
			return node;
		}

		static object ParseValue(PropertyObject.Kind kind, string text, bool escaped)
		{
			switch (kind)
			{
				case PropertyObject.Kind.Boolean: return bool.Parse(text.Trim());
				case PropertyObject.Kind.Integer64: return long.Parse(text.Trim(), CultureInfo.InvariantCulture);
				case PropertyObject.Kind.Number: return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
				default: return escaped ? new EngineUtility().Unescape(text, 0) : text;
			}
		}
	}
}
