/*
 * Holds ten float values split into batting, bowling and all-round groups, with no logic of its
 * own; each starts at zero because the constructor assigns nothing.
 */
namespace Cricket.Main.GameObject
{
    [System.Serializable]
    public class SelectionPolicy
    {
        public float BatSkill { get; set; }
        public float BatPlacement { get; set; }
        public float BatPower { get; set; }
        public float BatStrikeRate { get; set; }
        public float BowlSkill { get; set; }
        public float BowlSeam { get; set; }
        public float BowlSwing { get; set; }
        public float BowlSpin { get; set; }
        public float AllroundBat { get; set; }
        public float AllroundBowl { get; set; }
        public SelectionPolicy()
        {

        }
    }
}
