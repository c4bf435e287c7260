/*
 * Panel models, each overriding GetMaxNumber with fixed limits per peripheral type. Each override
 * tests the requested type with IsAssignableFrom against users, areas, points, outputs and, on
 * some models, doors, in that order, and returns the first match or 0. Because IsAssignableFrom
 * also matches base types, asking for a shared base such as BoschPanelPeripheral or KeepObject
 * hits the user branch first, so B3512 then returns 10. Types without a branch, such as BoschSked
 * or BoschDevice, get 0.
 */
namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// With no door branch, GetMaxNumber(typeof(BoschDoor)) falls through to 0, as it also does on
    /// B4512, B5512 and B6512.
    /// </summary>
    public class B3512 : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            // Matches BoschUser itself and any of its base types; for example, typeof(BoschUser)
            // returns 10 here.
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 10;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 1;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 16;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 3;
            }

            return 0;
        }
    }

    /// <summary>
    /// Limits rise over B3512: 32 users, 2 areas, 28 points and 27 outputs.
    /// </summary>
    public class B4512 : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 32;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 2;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 28;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 27;
            }

            return 0;
        }
    }
    /// <summary>
    /// 50 users, 4 areas, 48 points and 43 outputs; doors still return 0.
    /// </summary>
    public class B5512 : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 50;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 4;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 48;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 43;
            }

            return 0;
        }
    }
    /// <summary>
    /// 100 users, 6 areas, 96 points and 91 outputs; doors still return 0.
    /// </summary>
    public class B6512 : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 100;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 6;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 96;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 91;
            }

            return 0;
        }
    }
    /// <summary>
    /// The first model here with a door branch: 400 users, 8 areas, 75 points, 56 outputs and 2
    /// doors.
    /// </summary>
    public class B8512G : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 400;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 8;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 75;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 56;
            }

            // Tested last, so a door query reaches it only after the four sibling tests fail;
            // typeof(BoschDoor) returns 2.
            if (feature.IsAssignableFrom(typeof(BoschDoor)))
            {
                return 2;
            }


            return 0;
        }
    }
    /// <summary>
    /// The largest limits here: 2000 users, 32 areas, 599 points, 599 outputs and 32 doors.
    /// </summary>
    public class B9512G : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 2000;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 32;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 599;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 599;
            }

            if (feature.IsAssignableFrom(typeof(BoschDoor)))
            {
                return 32;
            }

            return 0;
        }
    }
    /// <summary>
    /// Same user, area, point and door limits as B8512G, but 67 outputs instead of 56.
    /// </summary>
    public class D7412Gv4 : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 400;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 8;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 75;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 67;
            }

            if (feature.IsAssignableFrom(typeof(BoschDoor)))
            {
                return 2;
            }

            return 0;
        }
    }
    /// <summary>
    /// 1000 users, 32 areas, 246 points, 131 outputs and 8 doors.
    /// </summary>
    public class D9412Gv4 : BoschPanel
    {
        public override int GetMaxNumber(System.Type feature)
        {
            if (feature.IsAssignableFrom(typeof(BoschUser)))
            {
                return 1000;
            }

            if (feature.IsAssignableFrom(typeof(BoschArea)))
            {
                return 32;
            }

            if (feature.IsAssignableFrom(typeof(BoschPoint)))
            {
                return 246;
            }

            if (feature.IsAssignableFrom(typeof(BoschOutput)))
            {
                return 131;
            }

            if (feature.IsAssignableFrom(typeof(BoschDoor)))
            {
                return 8;
            }

            return 0;
        }
    }
}
