/*
 * Plain serializable record of a sponsorship: its category, a skill range, an amount and a
 * whole-number duration range, all public fields without validation.
 */
namespace Cricket.Main.GameObject
{
    [System.Serializable]
    public class SponsorshipDescription
    {
        public enum SponsorshipType
        {
            Batting, Bowling, Drinks, Food, Car, Clothing
        }
        public string Name;
        public SponsorshipType Type;
        public float MinSkill;
        public float MaxSkill;
        public float Amount;
        public int MinDuration;
        public int MaxDuration;

        public SponsorshipDescription()
        {
        }
    }
}
