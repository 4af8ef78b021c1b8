/*
 * Holds an int id, a string name and a visible flag behind get/set properties that store any
 * assigned value without checks.
 */
namespace SolvoDor.Data
{
    public class HolderSmp
    {
        private int id_;
        private string name_;
        /// <summary>
        /// With no constructor, visible starts false and name starts null.
        /// </summary>
        private bool visible_;

        public int id
        {
            get => id_;
            set
            {
                id_ = value;
            }
        }

        public string name
        {
            get => name_;
            set
            {
                name_ = value;
            }
        }

        public bool visible
        {
            get => visible_;
            set
            {
                visible_ = value;
            }
        }
    }
}
