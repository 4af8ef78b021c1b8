/*
 * Stores two ids and an increment. The three-argument constructor sets them, getters read them,
 * and nothing else in the class changes them.
 */
namespace SolvoDor.Intf
{
    public class Edge
    {
        /// <summary>
        /// With this constructor, both ids and the increment stay at their default of 0.
        /// </summary>
        public Edge()
        {
        }

        private int pixOneId;
        private int pixTwoId;

        private int increment;

        public Edge(int p1, int p2, int inc)
        {
            pixOneId = p1;
            pixTwoId = p2;
            increment = inc;
        }


        public int getPixOneId()
        {
            return pixOneId;
        }


        public int getPixTwoId()
        {
            return pixTwoId;
        }


        public int getIncrement()
        {
            return increment;
        }




    }
}
