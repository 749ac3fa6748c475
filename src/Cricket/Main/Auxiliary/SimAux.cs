namespace Cricket.Main.Auxiliary
{
	//Simulated delivery metadata
	public class SimAux
	{
		/// <summary>
		/// Set when the simulated shot went in the air; a dismissal off such a shot strains the
		/// batting partners' relationship.
		/// </summary>
		public bool lofted;
	}
}
