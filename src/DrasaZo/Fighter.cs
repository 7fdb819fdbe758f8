/*
 * Holds a fighter's display name and its description text.
 */
namespace DrasaZo
{
    public struct Fighter
    {
        public string name;
        public string description;
    }
}
