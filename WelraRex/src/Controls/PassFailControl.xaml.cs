using System.Collections.Generic;
using System.Windows.Controls;
using SolvoDor.Data;
using SolvoDor.Insp;

namespace WelraRex.Controls
{
    /// <summary>
    /// PassFailControl.xaml: the inspection result by zone (pfcon_1 of the main window).
    /// </summary>
    public partial class PassFailControl : UserControl
    {
        public PassFailControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defects (with pits) and scratches of each zone of the profile; a zone fails when it fails on any fiber found.
        /// No profile or no result: nothing was found.
        /// The verdict goes to the main window: PASSES (1 pass, 0 fail, -1 nothing found) and FIND_CRITICAL (the core, the first zone, failed).
        /// </summary>
        public void SetPassFail(ProfileItem _profile, List<MultiResult> _multi)
        {
            // The empty list is bound on the no-result path too, so rows from an earlier result
            // are cleared rather than left on screen.
            List<ZoneResult> zones = new List<ZoneResult>();

            if (_profile == null || _profile.zoneList == null || _multi == null || _multi.Count == 0)
            {
                txt_result.Text = "NOT FOUND";
                ic_zone.ItemsSource = zones;
                Appenv.main.PASSES = -1;
                Appenv.main.FIND_CRITICAL = false;
                return;
            }

            bool passes = true;
            for (int x = 0; x < _profile.zoneList.Count; x++)
            {
                bool defects = true;
                bool scratches = true;
                for (int k = 0; k < _multi.Count; k++)
                {
                    // A result with fewer zones than the profile does not count against the zones
                    // it lacks. If no result reaches zone x, that zone passes both checks.
                    if (x < _multi[k].zoneList.Count)
                    {
                        if (!_multi[k].zoneList[x].passesDefects || !_multi[k].zoneList[x].passesPits)
                        {
                            defects = false;
                        }
                        if (!_multi[k].zoneList[x].passesScratches)
                        {
                            scratches = false;
                        }
                    }
                }
                passes = passes && defects && scratches;

                // A zone row always comes from the profile's zone list, so the row count is always
                // the profile's zone count.
                zones.Add(new ZoneResult()
                {
                    zone = _profile.zoneList[x].name,
                    defects = defects ? "PASS" : "FAIL",
                    scratches = scratches ? "PASS" : "FAIL"
                });
            }

            txt_result.Text = passes ? "PASS" : "FAIL";
            ic_zone.ItemsSource = zones;
            Appenv.main.PASSES = passes ? 1 : 0;
            // FIND_CRITICAL reads the "FAIL" text written above, so both must change together. An
            // empty profile zone list gives PASS with FIND_CRITICAL false.
            Appenv.main.FIND_CRITICAL = zones.Count > 0 && (zones[0].defects == "FAIL" || zones[0].scratches == "FAIL");
        }

        /// <summary>
        /// One row bound to ic_zone. defects and scratches hold only "PASS" or "FAIL".
        /// </summary>
        public class ZoneResult
        {
            public string zone { get; set; }
            public string defects { get; set; }
            public string scratches { get; set; }
        }
    }
}
