namespace Cricket.Main.Auxiliary
{
	/// <summary>
	/// The batsman's shot as chosen for the simulated bat: whether he means to hit it in the air.
	/// </summary>
	public class SimAux
	{
		public bool lofted;
	}
}
