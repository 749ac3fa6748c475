using System;
using System.Collections;
using Resources.Logs;
using Cricket.Utility;
using Cricket.Main;

namespace Utility.XML {
	[Serializable()]
	public class XMLAttribute
	{
		string name;
		string val;
		public XMLAttribute()
		{
		}
		public XMLAttribute(string n, string v)
		{
			name = n;
			val  = v;
		}
		public string Name
		{
			get {
				return name;
			}
			set {
				name = value;
			}
		}

		public string Value
		{
			get {
				return val;
			}
			set {
				val = value;
			}
		}
	}


	/// <summary>
	/// One node of the parsed tree. Type holds one of XMLParser's XML_NODE_* values; Index is the
	/// node's position in its parent's Child list.
	/// </summary>
	[Serializable()]
	public class XMLNode
	{
		public int index;
		public int type;
		public string tag;
		public string val;
		public XMLNode Parent;
		public ArrayList attribute;
		public ArrayList child;
		public int line;

		public XMLNode()
		{
		}
		public int Line
		{
			get {
				return line;
			}
			set {
				line = value;
			}
		}
		public int Index
		{
			get {
				return index;
			}
			set {
				index = value;
			}
		}
		public int Type
		{
			get {
				return type;
			}
			set {
				type = value;
			}
		}
		public string Tag
		{
			get {
				return tag;
			}
			set {
				tag = value;
			}
		}

		public string Value
		{
			get {
				return val;
			}
			set {
				val = value;
			}
		}

		public ArrayList Attribute
		{		
			get {
				return attribute;
			}
			set {
				attribute = value;
			}
		}
		public ArrayList Child
		{
			get {
				return child;
			}
			set {
				child = value;
			}
		}
	}

	/** XML Parser Class
	 *  Parses the XML assets into C# Code
	 *  For the ability to access them as well
	 *  Converts XML into a tree structure
	 *  Example:
	 *    In the XML file:\
	 *    <SOMETHING>
	 *	   <TEST ITEM="1">5 </TEST>
	 *     </SOMETHING>
	 *
	 *   In your C# code:
	 *     XMLParser test = new XMLParser(filename);
	 *    XMLNode node = test.Root;
	 *    if(node.attribute[0].Name.CompareTo("ITEM") == 0) 
	 *        if(node.attribute[0].Value.CompareTo("1") == 0) int id = Int.Parse(node.Value); 
	 */
	[Serializable()]
	public class XMLParser
	{
		/// <summary>
		/// Closing tags are stored in the tree as TERMINATE sibling nodes after the element they
		/// close, so a walk over Child sees them as well.
		/// </summary>
		public const int XML_NODE_ELEMENT = 1;
		public const int XML_NODE_VALUE = 2;
		public const int XML_NODE_TERMINATE = 3;

		public const int XML_ERROR_MISMATCHED_TAG = -1;
		public const int XML_ERROR_NONTERMINATED_TAG = -2;
		public const int XML_OK = 0;

		XMLNode root;
		XMLNode currentNode;


		/** Creates a new XML Parser
		 * with a null root
		 */
		public XMLParser() {
			root = null;
			currentNode = null;
		}

		/** Creates a new XMLParser according to the file 
		 * and parses it to the member variables
		 @filename The XML asset to open and parse
		 */
		public XMLParser(string filename) {
			root = null;
			currentNode = null;
			int error = Parse(filename);
			if (error == XML_ERROR_NONTERMINATED_TAG)
		    LogManager.Instance.AddMessage(2, "Non-terminated tag found in: " + filename);
			else if (error == XML_ERROR_MISMATCHED_TAG)
				LogManager.Instance.AddMessage(2, "Mismatched tag found in: " + filename);
		}

		/** Parses the XML file
		 @param filename The XML asset to open and parse
		 @return Returns the error (if a file was not parsed correctly)
		 */
		public int Parse(string filename) {
			// A minimal parser: no comments, declarations, CDATA or entities. Attributes are split
			// on spaces, so a quoted value that contains a space is broken apart.
			FastFileReader reader = new FastFileReader(Game.Asset(filename));
			try {
			ArrayList tags2 = new ArrayList();
			
			// Holds the previous character but is never read.
			char c = '\0';

			char r;
			string t = "";
			string v = "";
			string attr = "";
			ArrayList attributes = new ArrayList();
			bool isOpenTag = false;
			bool isCloseTag = false;
			bool isValue = false;
			bool isAttribute = false;

			int line = 0;

			while(reader.Peek() != -1) {
				r = (char)reader.Read();

				if(r == '\n')
					line++;

				if(r == '<') {
					isOpenTag = true;
					isCloseTag = false;
					isValue = false;
					isAttribute = false;
					attributes = new ArrayList();
					t = "";
					attr = "";
				}
				else if (r == '>') {
					if(attr.Length > 0)
						attributes.Add(attr);
					ArrayList atts = new ArrayList();
					if(attributes.Count > 0) {
						for(int i = 0; i < attributes.Count; i++) {
							string attrs = (string)attributes[i];
							XMLAttribute something = null;
							try {
								// Text before the first '=' is the name and everything after it is
								// the value. An attribute without '=' is logged and dropped.
								something = new XMLAttribute(attrs.Substring(0, attrs.IndexOf('=')), attrs.Substring(attrs.IndexOf("=") + 1));
							} catch(Exception e) {
								string str = "Error loading [" + filename + "]: " + e.Message + ": " + attrs;

								LogManager.Instance.AddMessage(2, str);
							}
							if(something == null)
								continue;
							// Strips every double quote from the value, including any inside it,
							// walking backwards so removals do not shift characters not yet
							// visited.
							for(int j = something.Value.Length - 1; j >= 0; j--) {
								if(something.Value[j] == '"') {
									something.Value = something.Value.Remove(j, 1);
								}
							}
							atts.Add(something);
						}
					}
					// Opening tag: nodes open until a '/' follows '<'. A self-closing tag like
					// <a/> is therefore taken as a closing tag named "a"; with attributes,
					// <a b="c"/>, it stays open and the '/' is kept in its last attribute.
					if(isOpenTag) {
						isValue = true;
						tags2.Add(t);
						if(root != null) {
							int index = currentNode.Child.Count;
							XMLNode newnode = new XMLNode();
							newnode.Index = index;
							newnode.Child = new ArrayList();
							newnode.Attribute = atts;
							newnode.Parent = currentNode;
							newnode.Tag = t;
							newnode.Value = "";
							newnode.Type = XML_NODE_ELEMENT;
							newnode.Line = line;
							currentNode.Child.Add(newnode);
							currentNode = (XMLNode)currentNode.Child[currentNode.Child.Count - 1];
						}
						else {
							root = new XMLNode();
							root.Index = 0;
							root.Attribute = atts;
							root.Child = new ArrayList();
							root.Parent = null;
							root.Tag = t;
							root.Value = "";
							root.Type = XML_NODE_ELEMENT;
							root.Line = line;
							currentNode = root;
						}
						v = "";
					}
					else if(isCloseTag) {
						if(v.Length > 0) {
							currentNode.Value = v;
							currentNode.Type = XML_NODE_VALUE;
						}
						if(currentNode.Parent != null) {
							XMLNode newnode = new XMLNode();
							newnode.Child = new ArrayList();
							newnode.Attribute = atts;
							newnode.Index = currentNode.Parent.Child.Count;
							newnode.Parent = currentNode.Parent;
							newnode.Tag = t;
							newnode.Value = "";
							newnode.Line = line;
							newnode.Type = XML_NODE_TERMINATE;
							currentNode.Parent.Child.Add(newnode);
						}
						// Tags are matched by name on a stack. On a mismatch the method returns at
						// once, leaving a partial tree in Root.
						if(tags2.Count < 1) {
							return XML_ERROR_MISMATCHED_TAG;
						}
						else {
							string parentTag = (string)tags2[tags2.Count - 1];
							tags2.RemoveAt(tags2.Count - 1);
							if(parentTag.CompareTo(t) != 0) {
								return XML_ERROR_MISMATCHED_TAG;
							}
						}
						if(tags2.Count > 0) {
							t = (string)tags2[tags2.Count - 1];
							if(currentNode != null) {
								currentNode = currentNode.Parent;
							}
							else {
								currentNode = null;
							}
						}
						else {
							t = "";
						}
						v = "";
					}
					else {
						// A '>' that is not inside any tag.
						return XML_ERROR_NONTERMINATED_TAG;
					}

					isCloseTag = isOpenTag = isAttribute = false;
				}
				else if(r == '/' && isOpenTag && !isAttribute) {
					isOpenTag = false;
					isCloseTag = true;
					isValue = false;
					isAttribute = false;
				}
				else if(!isAttribute && (isOpenTag || isCloseTag)) {
					if(r == ' ' && t.Length > 0) {
						isAttribute = true;
					}
					else {
						t += r;
					}
				}
				else if(isAttribute) {
					if(r == ' ') {
						if(attr.Length > 0)
							attributes.Add(attr);
						attr = "";
					}
					else {
						attr += r;
					}

				}
				else if(isValue) {
					v += r;
				}
				c = r;
			}
			if (tags2.Count > 0)
				return XML_ERROR_NONTERMINATED_TAG;
			currentNode = null;
			return XML_OK;
			} finally {
				// The reader is closed on every return and on any exception.
				reader.Close();
			}
		}

		/// <summary>
		/// Same state machine reading from bytes, with each byte taken as one character, so
		/// multi-byte text is not decoded. Unlike the file version, it records no line numbers,
		/// ignores the root's attributes, and lets a malformed attribute throw.
		/// </summary>
		public int Parse(byte[] stream) {
			ArrayList tags2 = new ArrayList();
			
			char c = '\0';

			char r;
			string t = "";
			string v = "";
			string attr = "";
			ArrayList attributes = new ArrayList();
			bool isOpenTag = false;
			bool isCloseTag = false;
			bool isValue = false;
			bool isAttribute = false;

			for (int pos = 0; pos < stream.Length; pos++) {
				r = (char)stream[pos];
				if (r == '<') {
					isOpenTag = true;
					isCloseTag = false;
					isValue = false;
					isAttribute = false;
					attributes = new ArrayList();
					t = "";
					attr = "";
				} else if (r == '>') {
					if (attr.Length > 0)
						attributes.Add(attr);
					ArrayList atts = new ArrayList();
					if (attributes.Count > 0) {
						for (int i = 0; i < attributes.Count; i++) {
							string attrs = (string)attributes[i];
							XMLAttribute something = new XMLAttribute(attrs.Substring(0, attrs.IndexOf('=')),
								attrs.Substring(attrs.IndexOf('=') + 1));
							// Steps back after a removal so the character that moves into position
							// j is checked too.
							for (int j = 0; j < something.Value.Length; j++) {
								if (something.Value[j] == '"') {
									something.Value = something.Value.Remove(j, 1);
									j--;
								}
							}
							atts.Add(something);
						}
					}
					if (isOpenTag) {
						isValue = true;
						tags2.Add(t);
						if (root != null) {
							int index = currentNode.Child.Count;
							XMLNode newnode = new XMLNode();
							newnode.Index = index;
							newnode.Child = new ArrayList();
							newnode.Attribute = atts;
							newnode.Parent = currentNode;
							newnode.Tag = t;
							newnode.Value = "";
							newnode.Type = XML_NODE_ELEMENT;
							currentNode.Child.Add(newnode);
							currentNode = (XMLNode)currentNode.Child[currentNode.Child.Count - 1];
						}
						else {
							root = new XMLNode();
							root.Index = 0;
							root.Attribute = new ArrayList();
							root.Child = new ArrayList();
							root.Parent = null;
							root.Tag = t;
							root.Value = "";
							root.Type = XML_NODE_ELEMENT;
							currentNode = root;
						}
						v = "";
					}
					else if (isCloseTag) {
						if (v.Length > 0) {
							currentNode.Value = v;
							currentNode.Type = XML_NODE_VALUE;
						}
						if (currentNode.Parent != null) {
							XMLNode newnode = new XMLNode();
							newnode.Child = new ArrayList();
							newnode.Attribute = atts;
							newnode.Index = currentNode.Parent.Child.Count;
							newnode.Parent = currentNode.Parent;
							newnode.Tag = t;
							newnode.Value = "";
							newnode.Type = XML_NODE_TERMINATE;
							currentNode.Parent.Child.Add(newnode);
						}
						if (tags2.Count < 1) {
							return XML_ERROR_MISMATCHED_TAG;
						}
						else {
							string parentTag = (string)tags2[tags2.Count - 1];
							tags2.RemoveAt(tags2.Count - 1);
							if (parentTag.CompareTo(t) != 0) {
								return XML_ERROR_MISMATCHED_TAG;
							}
						}
						if (tags2.Count > 0) {
							t = (string)tags2[tags2.Count - 1];
							if (currentNode != null) {
								currentNode = currentNode.Parent;
							}
							else {
								currentNode = null;
							}
						}
						else {
							t = "";
						}
						v = "";
					}
					else {
						return XML_ERROR_NONTERMINATED_TAG;
					}

					isCloseTag = isOpenTag = isAttribute = false;
				}
				else if (r == '/' && isOpenTag && !isAttribute) {
					isOpenTag = false;
					isCloseTag = true;
					isValue = false;
					isAttribute = false;
				}
				else if (!isAttribute && (isOpenTag || isCloseTag)) {
					if (r == ' ' && t.Length > 0) {
						isAttribute = true;
					}
					else {
						t += r;
					}
				}
				else if (isAttribute) {
					if (r == ' ') {
						if (attr.Length > 0)
							attributes.Add(attr);
						attr = "";
					}
					else {
						attr += r;
					}

				}
				else if (isValue) {
					v += r;
				}
				c = r;
			}
			if (tags2.Count > 0)
				return XML_ERROR_NONTERMINATED_TAG;
			currentNode = null;
			return XML_OK;

		}

		public XMLNode Root
		{
			get {
				return root;
			}
		}

		public XMLNode PreviousNode
		{
			get {
				return currentNode.Parent;
			}
		}

		/// <summary>
		/// Steps to the next node in pre-order, including TERMINATE nodes, climbing through parents
		/// to find the next sibling. At the end of the tree it returns null, and the call after
		/// that starts again from the root.
		/// </summary>
		public XMLNode NextNode
		{
			get {
				if(currentNode == null) {
					currentNode = root;
					return currentNode;
				}
				if(currentNode.Child.Count > 0) {
					XMLNode next = (XMLNode)currentNode.Child[0];
					currentNode = next;
					return next;
				}
				else {
					int index = -1;
					bool found = false;
					XMLNode nextSibling = null;
					while(currentNode != null && !found) {
						index = currentNode.Index;
						currentNode = currentNode.Parent;
						nextSibling = currentNode;

						// The parent chain has been used up once currentNode becomes null;
						// nextSibling is then null as well.
						if(currentNode != null && (index + 1 < currentNode.Child.Count)) {
							nextSibling = (XMLNode)currentNode.Child[(index + 1)];
							currentNode = nextSibling;
							found = true;
						}
					}
					return nextSibling;
				}
			}
		}

		public XMLNode CurrentNode
		{
			get {
				return currentNode;
			}
		}
	}

}
