/*
 * Pairs a list of CommonItem with one JigItem; with no constructor both start null, so callers
 * must assign them before use.
 */
using System.Collections.Generic;

namespace SolvoDor.Data
{
    public class JigStructured
    {
        private List<CommonItem> jtylist_;
        private JigItem jig_;

        public List<CommonItem> jtylist
        {
            get => jtylist_;
            set
            {
                jtylist_ = value;
            }
        }

        public JigItem jig
        {
            get => jig_;
            set
            {
                jig_ = value;
            }
        }
    }
}
