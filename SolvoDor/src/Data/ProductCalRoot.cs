/*
 * Wraps a list of ProductCalModel rows; list stays null until assigned, since nothing initializes
 * it.
 */
using System.Collections.Generic;

namespace SolvoDor.Data
{
    public class ProductCalRoot
    {
        private List<ProductCalModel> list_;

        public List<ProductCalModel> list
        {
            get => list_;
            set
            {
                list_ = value;
            }
        }
    }
}
