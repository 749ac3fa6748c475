/*
 * Reads XML-like text into a tree of XMLNode objects with XMLAttribute lists, scanning one
 * character at a time in Parse, from either an asset file or a byte array. A list of open tag
 * names, used as a stack, checks that each closing tag matches the latest open one, while
 * currentNode marks where new children are attached. Each closing tag also adds a TERMINATE node
 * to the closed element's parent, so child lists mix elements with their end markers. After a
 * successful parse currentNode is null, and NextNode then uses it as a cursor for a depth-first
 * walk starting at Root.
 */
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


	[Serializable()]
	public class XMLNode
	{
		/// <summary>
		/// Position of this node in its parent's Child list, counting TERMINATE nodes; the root's
		/// is 0.
		/// </summary>
		public int index;
		/// <summary>
		/// One of XMLParser's XML_NODE_ constants.
		/// </summary>
		public int type;
		public string tag;
		public string val;
		public XMLNode Parent;
		public ArrayList attribute;
		/// <summary>
		/// Holds XMLNode objects in document order, each element followed by the TERMINATE node of
		/// its closing tag.
		/// </summary>
		public ArrayList child;
		/// <summary>
		/// Number of newlines read up to the node's '&gt;', so the first line is 0; the byte-array
		/// Parse leaves it 0.
		/// </summary>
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
		/// ELEMENT is set when a node opens and becomes VALUE when non-empty text sits directly
		/// before its closing tag; TERMINATE marks nodes made for closing tags.
		/// </summary>
		public const int XML_NODE_ELEMENT = 1;
		public const int XML_NODE_VALUE = 2;
		public const int XML_NODE_TERMINATE = 3;

		public const int XML_ERROR_MISMATCHED_TAG = -1;
		public const int XML_ERROR_NONTERMINATED_TAG = -2;
		public const int XML_OK = 0;

		XMLNode root;
		/// <summary>
		/// While parsing, the open element that new children attach to; afterwards, the NextNode
		/// cursor.
		/// </summary>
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
			// Only the two error codes are logged; XML_OK is silent, and a partial tree from a
			// failed parse stays in Root.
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
			FastFileReader reader = new FastFileReader(Game.Asset(filename));
			try {
			ArrayList openTags = new ArrayList();
			
			char previous = '\0';

			char current;
			string tag = "";
			string text = "";
			string attr = "";
			ArrayList attributes = new ArrayList();
			bool isOpenTag = false;
			bool isCloseTag = false;
			bool isValue = false;
			bool isAttribute = false;

			int line = 0;

			while(reader.Peek() != -1) {
				current = (char)reader.Read();

				if(current == '\n')
					line++;

				// A '<' drops any tag name or attributes collected so far and stops text
				// collection.
				if(current == '<') {
					isOpenTag = true;
					isCloseTag = false;
					isValue = false;
					isAttribute = false;
					attributes = new ArrayList();
					tag = "";
					attr = "";
				}
				else if (current == '>') {
					// Tokens are split on ' ' only, so title="a b" gives title="a and b". The
					// second has no '=', so Substring throws and the token is logged and skipped,
					// leaving title as a.
					if(attr.Length > 0)
						attributes.Add(attr);
					ArrayList nodeAttributes = new ArrayList();
					if(attributes.Count > 0) {
						for(int i = 0; i < attributes.Count; i++) {
							string attrs = (string)attributes[i];
							XMLAttribute attribute = null;
							try {
								// The name is the text before the first '=' and the value is
								// everything after it, including any further '='.
								attribute = new XMLAttribute(attrs.Substring(0, attrs.IndexOf('=')), attrs.Substring(attrs.IndexOf("=") + 1));
							} catch(Exception e) {
								string message = "Error loading [" + filename + "]: " + e.Message + ": " + attrs;

								LogManager.Instance.AddMessage(2, message);
							}
							if(attribute == null)
								continue;
							// Every double quote anywhere in the value is removed, not only the
							// outer pair; single quotes are kept.
							for(int j = attribute.Value.Length - 1; j >= 0; j--) {
								if(attribute.Value[j] == '"') {
									attribute.Value = attribute.Value.Remove(j, 1);
								}
							}
							nodeAttributes.Add(attribute);
						}
					}
					// Opening tag: nodes open until a '/' follows '<'. A self-closing tag like
					// <a/> is therefore taken as a closing tag named "a"; with attributes,
					// <a b="c"/>, it stays open and the '/' is kept in its last attribute.
					if(isOpenTag) {
						isValue = true;
						openTags.Add(tag);
						// Once a root exists, every later open tag becomes a child of currentNode,
						// so a second top-level element ends up under the first.
						if(root != null) {
							int index = currentNode.Child.Count;
							XMLNode newnode = new XMLNode();
							newnode.Index = index;
							newnode.Child = new ArrayList();
							newnode.Attribute = nodeAttributes;
							newnode.Parent = currentNode;
							newnode.Tag = tag;
							newnode.Value = "";
							newnode.Type = XML_NODE_ELEMENT;
							newnode.Line = line;
							currentNode.Child.Add(newnode);
							currentNode = (XMLNode)currentNode.Child[currentNode.Child.Count - 1];
						}
						else {
							root = new XMLNode();
							root.Index = 0;
							root.Attribute = nodeAttributes;
							root.Child = new ArrayList();
							root.Parent = null;
							root.Tag = tag;
							root.Value = "";
							root.Type = XML_NODE_ELEMENT;
							root.Line = line;
							currentNode = root;
						}
						text = "";
					}
					else if(isCloseTag) {
						// Text is gathered only between an open tag and the next '<': in
						// <A><B>x</B>y</A>, B gets Value x and type VALUE, y is never collected,
						// and A stays ELEMENT with an empty Value. Whitespace is kept.
						if(text.Length > 0) {
							currentNode.Value = text;
							currentNode.Type = XML_NODE_VALUE;
						}
						// The root has no parent, so its closing tag adds no TERMINATE node; for
						// <R><A>1</A></R>, R.Child is [A, /A] with indexes 0 and 1.
						if(currentNode.Parent != null) {
							XMLNode newnode = new XMLNode();
							newnode.Child = new ArrayList();
							newnode.Attribute = nodeAttributes;
							newnode.Index = currentNode.Parent.Child.Count;
							newnode.Parent = currentNode.Parent;
							newnode.Tag = tag;
							newnode.Value = "";
							newnode.Line = line;
							newnode.Type = XML_NODE_TERMINATE;
							currentNode.Parent.Child.Add(newnode);
						}
						// The TERMINATE node is added before the name check, so a mismatched close
						// still leaves it in the tree when the error returns.
						if(openTags.Count < 1) {
							return XML_ERROR_MISMATCHED_TAG;
						}
						else {
							string parentTag = (string)openTags[openTags.Count - 1];
							openTags.RemoveAt(openTags.Count - 1);
							if(parentTag.CompareTo(tag) != 0) {
								return XML_ERROR_MISMATCHED_TAG;
							}
						}
						// When the last open tag closes, currentNode stays on the closed element
						// rather than moving up.
						if(openTags.Count > 0) {
							tag = (string)openTags[openTags.Count - 1];
							if(currentNode != null) {
								currentNode = currentNode.Parent;
							}
							else {
								currentNode = null;
							}
						}
						else {
							tag = "";
						}
						text = "";
					}
					else {
						// A '>' with no tag open, as in the text x > y, ends the parse with
						// XML_ERROR_NONTERMINATED_TAG.
						return XML_ERROR_NONTERMINATED_TAG;
					}

					isCloseTag = isOpenTag = isAttribute = false;
				}
				else if(current == '/' && isOpenTag && !isAttribute) {
					isOpenTag = false;
					isCloseTag = true;
					isValue = false;
					isAttribute = false;
				}
				else if(!isAttribute && (isOpenTag || isCloseTag)) {
					// Only a space ends the tag name, so tabs and newlines become part of it. A
					// space before any name character is also kept, so < a> is read as tag " a".
					if(current == ' ' && tag.Length > 0) {
						isAttribute = true;
					}
					else {
						tag += current;
					}
				}
				else if(isAttribute) {
					if(current == ' ') {
						if(attr.Length > 0)
							attributes.Add(attr);
						attr = "";
					}
					else {
						attr += current;
					}

				}
				else if(isValue) {
					text += current;
				}
				previous = current;
			}
			if (openTags.Count > 0)
				return XML_ERROR_NONTERMINATED_TAG;
			// Clearing the cursor makes the next NextNode call start at Root.
			currentNode = null;
			return XML_OK;
			} finally {
				// The reader is closed on every return and on any exception.
				reader.Close();
			}
		}

		/// <summary>
		/// Uses the same scanner over bytes, each taken as the char of equal code, with these
		/// differences: no line numbers are kept, the root gets an empty attribute list instead of
		/// its parsed attributes, and an attribute token without '=' throws out of Parse instead of
		/// being logged and skipped.
		/// </summary>
		public int Parse(byte[] stream) {
			ArrayList openTags = new ArrayList();
			
			char previous = '\0';

			char current;
			string tag = "";
			string text = "";
			string attr = "";
			ArrayList attributes = new ArrayList();
			bool isOpenTag = false;
			bool isCloseTag = false;
			bool isValue = false;
			bool isAttribute = false;

			for (int pos = 0; pos < stream.Length; pos++) {
				current = (char)stream[pos];
				if (current == '<') {
					isOpenTag = true;
					isCloseTag = false;
					isValue = false;
					isAttribute = false;
					attributes = new ArrayList();
					tag = "";
					attr = "";
				} else if (current == '>') {
					if (attr.Length > 0)
						attributes.Add(attr);
					ArrayList nodeAttributes = new ArrayList();
					if (attributes.Count > 0) {
						for (int i = 0; i < attributes.Count; i++) {
							string attrs = (string)attributes[i];
							XMLAttribute attribute = new XMLAttribute(attrs.Substring(0, attrs.IndexOf('=')),
								attrs.Substring(attrs.IndexOf('=') + 1));
							for (int j = 0; j < attribute.Value.Length; j++) {
								if (attribute.Value[j] == '"') {
									// Stepping back re-checks the position the removal shifted the
									// next character into, so consecutive quotes are all removed.
									attribute.Value = attribute.Value.Remove(j, 1);
									j--;
								}
							}
							nodeAttributes.Add(attribute);
						}
					}
					if (isOpenTag) {
						isValue = true;
						openTags.Add(tag);
						if (root != null) {
							int index = currentNode.Child.Count;
							XMLNode newnode = new XMLNode();
							newnode.Index = index;
							newnode.Child = new ArrayList();
							newnode.Attribute = nodeAttributes;
							newnode.Parent = currentNode;
							newnode.Tag = tag;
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
							root.Tag = tag;
							root.Value = "";
							root.Type = XML_NODE_ELEMENT;
							currentNode = root;
						}
						text = "";
					}
					else if (isCloseTag) {
						if (text.Length > 0) {
							currentNode.Value = text;
							currentNode.Type = XML_NODE_VALUE;
						}
						if (currentNode.Parent != null) {
							XMLNode newnode = new XMLNode();
							newnode.Child = new ArrayList();
							newnode.Attribute = nodeAttributes;
							newnode.Index = currentNode.Parent.Child.Count;
							newnode.Parent = currentNode.Parent;
							newnode.Tag = tag;
							newnode.Value = "";
							newnode.Type = XML_NODE_TERMINATE;
							currentNode.Parent.Child.Add(newnode);
						}
						if (openTags.Count < 1) {
							return XML_ERROR_MISMATCHED_TAG;
						}
						else {
							string parentTag = (string)openTags[openTags.Count - 1];
							openTags.RemoveAt(openTags.Count - 1);
							if (parentTag.CompareTo(tag) != 0) {
								return XML_ERROR_MISMATCHED_TAG;
							}
						}
						if (openTags.Count > 0) {
							tag = (string)openTags[openTags.Count - 1];
							if (currentNode != null) {
								currentNode = currentNode.Parent;
							}
							else {
								currentNode = null;
							}
						}
						else {
							tag = "";
						}
						text = "";
					}
					else {
						return XML_ERROR_NONTERMINATED_TAG;
					}

					isCloseTag = isOpenTag = isAttribute = false;
				}
				else if (current == '/' && isOpenTag && !isAttribute) {
					isOpenTag = false;
					isCloseTag = true;
					isValue = false;
					isAttribute = false;
				}
				else if (!isAttribute && (isOpenTag || isCloseTag)) {
					if (current == ' ' && tag.Length > 0) {
						isAttribute = true;
					}
					else {
						tag += current;
					}
				}
				else if (isAttribute) {
					if (current == ' ') {
						if (attr.Length > 0)
							attributes.Add(attr);
						attr = "";
					}
					else {
						attr += current;
					}

				}
				else if (isValue) {
					text += current;
				}
				previous = current;
			}
			if (openTags.Count > 0)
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

		/// <summary>
		/// Returns the parent of the current node without moving the cursor; currentNode must be
		/// non-null, so after Parse NextNode has to be called first.
		/// </summary>
		public XMLNode PreviousNode
		{
			get {
				return currentNode.Parent;
			}
		}

		/// <summary>
		/// Pre-order walk: the current node's first child if it has one, otherwise the next sibling
		/// of the nearest node, itself or an ancestor, that has one. For R with children [A, /A]
		/// the calls return R, A, /A, then null. Since currentNode is then null, the next call
		/// starts again at R.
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

		/// <summary>
		/// Null right after a successful Parse; after an error it stays where parsing stopped.
		/// </summary>
		public XMLNode CurrentNode
		{
			get {
				return currentNode;
			}
		}
	}

}
