/*
 * Stores three integer indices in a three-element array, readable together through Index or one by
 * one through A, B and C.
 */
using System;

using System.Xml.Serialization;

namespace Utility.Graphics
{
	[System.Serializable]
	public class IndexedTriangle
	{
		int[] index;

		public IndexedTriangle()
		{
			index = new int[3];
		}

		public IndexedTriangle(int a, int b, int c)
		{
			index = new int[3];
			index[0] = a;
			index[1] = b;
			index[2] = c;
		}

		/// <summary>
		/// Assigning an array with fewer than three elements makes A, B or C throw.
		/// </summary>
		public int[] Index { get { return index; } set { index = value; } }

		public int A { get { return index[0]; } }
		public int B { get { return index[1]; } }
		public int C { get { return index[2]; } }
	}
}
