/*
 * Wraps one controller record as a list row, adding a display label and a local-time last ping.
 * The label comes from a fixed table keyed by the runtime class name of the wrapped item. Any
 * class name not in the table falls back to a label derived from the name itself.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class ControllersListItemViewModel: InfoViewModel<Lanmerel.Keep.WebApi.Model.ControllerInfo>
    {
        public string TypeName
        {
            get
            {
                // Switches on the runtime type's simple name, not the declared type, so each
                // subclass is matched by its exact class name and a renamed class silently drops
                // to the default branch.
                switch (Item.GetType().Name)
                {
                    case "Ep1501Info":
                        return "FN-C1501 (EP1501)";
                    case "Ep1502Info":
                        return "FN-C3202 (EP1502)";
                    case "Ep2500Info":
                        return "FN-C3200 (EP2500)";
                    case "M5_ICInfo":
                        return "FN-M5-IC (M5-IC)";
                    case "Ep4502Info":
                        return "FN-C4502 (EP4502)";
                    case "MS_ICSInfo":
                        return "FN-MS-ICS (MS-ICS)";
                    case "Pw6k1IcInfo":
                        return "Dorvevia - PW6K1IC";
                    case "Pro32IcInfo":
                        return "Dorvevia - PRO32IC";
                    case "Pro42IcInfo":
                        return "Dorvevia - PRO42IC";
                    case "Pim400_1501Info":
                        return "Dorvevia - PIM400-1501";
                    case "Ax_SscInfo":
                        return "AccessXpert - AX-SSC";
                    case "Lp1501Info":
                        return "FN-LP1501 (LP1501)";
                    case "Lp3202Info":
                        return "FN-LP3202 (LP1502)";
                    case "Lp3200Info":
                        return "FN-LP3200 (LP2500)";
                    case "Lp4502Info":
                        return "FN-LP4502 (LP4502)";
                    case "IsonasRC04Info":
                        return "Isonas RC04";
                    case "IsonasIPBridge2Info":
                        return "Isonas IPBridge2";
                    case "IsonasIPBridge3Info":
                        return "Isonas IPBridge3";
                    case "EdgeG2Info":
                        return "iStar Edge(G2)";
                    case "SafrControllerInfo":
                        return "Safr";
                    case "Mp1501Info":
                        return "MP1501";
                    case "Mp1502Info":
                        return "MP1202";
                    case "Mp2500Info":
                        return "MP2500";
                    case "Mp4502Info":
                        return "MP4502";
                    default:
                        // Replace removes every occurrence of "Info", not only a suffix, before
                        // AddSpacesToSentence runs; a class named "InfoPanelInfo" would reach it
                        // as "Panel".
                        return Item.GetType().Name.Replace("Info", string.Empty).AddSpacesToSentence(true);
                }
            }
            // The setter discards assignments, so the label is always recomputed from Item.
            set
            {}
        }

        /// <summary>
        /// Stays null when the record has no ping; otherwise the stored time is converted to the
        /// machine's local zone.
        /// </summary>
        public DateTime? LastPing => Item.LastPing?.ToLocalTime();

        public ControllersListItemViewModel(Lanmerel.Keep.WebApi.Model.ControllerInfo controller) : base(controller)
        {
        }
    }
}
