/*
 * Holds a product_id and a device_id together with correction_x, correction_y and correction_z
 * doubles and an int led, all plain properties stored as assigned.
 */
namespace SolvoDor.Data
{
    public class ProductCorrItem
    {
        private int product_id_;
        private int device_id_;
        private double correction_x_;
        private double correction_y_;
        private double correction_z_;
        /// <summary>
        /// With no constructor every member starts at zero, so an item left unset reads as zero
        /// correction in x, y and z with product_id and device_id both 0.
        /// </summary>
        private int led_;
        public int product_id
        {
            get => product_id_;
            set
            {
                product_id_ = value;
            }
        }
        public int device_id
        {
            get => device_id_;
            set
            {
                device_id_ = value;
            }
        }
        public double correction_x
        {
            get => correction_x_;
            set
            {
                correction_x_ = value;
            }
        }
        public double correction_y
        {
            get => correction_y_;
            set
            {
                correction_y_ = value;
            }
        }
        public double correction_z
        {
            get => correction_z_;
            set
            {
                correction_z_ = value;
            }
        }
        public int led
        {
            get => led_;
            set
            {
                led_ = value;
            }
        }
    }
}
