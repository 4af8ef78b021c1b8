/*
 * Models one pixel with a float phase value, an index, a validity flag, an inverse reliability and
 * an integer increment, plus the size and id of the group it belongs to. The full constructor puts
 * the pixel alone in a group named by its own index, and callers then regroup it through the
 * setters.
 */
namespace SolvoDor.Intf
{
    public class Pixel
    {
        /// <summary>
        /// Leaves every field at its default, so the group size is 0 and the single-group flag is
        /// false, unlike the full constructor.
        /// </summary>
        public Pixel()
        {
        }

        public Pixel(float pV, int id, bool v, float iR, int inc)
        {
            phaseValue = pV;
            index = id;
            validity = v;
            inverseReliability = iR;
            increment = inc;
            // Starts as a one-pixel group identified by its own index; for example, index 7 gives
            // group 7 with size 1.
            nbrOfPixelsInGroup = 1;
            groupId = id;
            singlePixelGroup = true;
        }

        private float phaseValue;
        public float getPhaseValue()
        {
            return phaseValue;
        }

        private int index;
        public int getIndex()
        {
            return index;
        }

        private bool validity;
        public bool getValidity()
        {
            return validity;
        }

        private float inverseReliability;
        public float getInverseReliability()
        {
            return inverseReliability;
        }

        private int increment;
        public int getIncrement()
        {
            return increment;
        }

        private int nbrOfPixelsInGroup;
        public int getNbrOfPixelsInGroup()
        {
            return nbrOfPixelsInGroup;
        }

        private int groupId;
        public int getGroupId()
        {
            return groupId;
        }

        private bool singlePixelGroup;
        public bool getSinglePixelGroup()
        {
            return singlePixelGroup;
        }

        public void setIncrement(int inc)
        {
            increment = inc;
        }

        /// <summary>
        /// Adds to the current increment instead of replacing it, so an increment of 2 changed by
        /// -1 becomes 1.
        /// </summary>
        public void changeIncrement(int inc)
        {
            increment += inc;
        }

        /// <summary>
        /// Group size, group id and the single-group flag are set separately, and nothing here
        /// keeps them consistent with each other.
        /// </summary>
        public void setNbrOfPixelsInGroup(int nbr)
        {
            nbrOfPixelsInGroup = nbr;
        }

        public void setGroupId(int gId)
        {
            groupId = gId;
        }

        public void setSinglePixelGroup(bool s)
        {
            singlePixelGroup = s;
        }
    }
}
