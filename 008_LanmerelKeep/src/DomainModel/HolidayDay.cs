/*
 * Validates holiday days through the repository's add, update and delete hooks. An add requires
 * ForDays between 0 and 127 and fewer than 255 existing holiday days in the resource instance,
 * counted under a type lock. A master day may live only in a Var or Enterprise instance unless it
 * carries a MasterHolidayDay link, and a linked master cannot change its name, date or length. An
 * unlinked master instead passes its edits to UpdateLinkedHolidayDays, and deleting it breaks
 * those links. Equality depends only on date and length.
 */
namespace Lanmerel.Keep.DomainModel {
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using Serilog;

    public class HolidayDay : KeepObject, IVerifyInstance, IEquatable<HolidayDay> {
        /// <summary>The day this holiday occurs on</summary>
        public DateTime DayOfHoliday { get; set; }

        /// <summary>How long the holiday last for (in Days)</summary>
        public int ForDays { get; set; }

        /// <summary>If marked as true, then this is part of a Master Holiday day, and will set SilverKey correctly</summary>
        public bool IsSpecialDay { get; set; }

        /// <summary>Indicates the type of the special day</summary>
        public HolidayExceptionTypes HolidayExceptionType { get; set; }

        /// <summary>If True, this is a master HolidayDay.</summary>
        public bool IsMaster { get; set; }
        
        /// <summary>
        /// Only master days have links to break, so a plain day is deleted with no clean-up.
        /// </summary>
        public async Task AfterDelete(Repository repository) {
            //Allow the delete.  Clean up the links on the old holidayDay object.
            if (IsMaster == false) {
                return;
            }

            await repository.BreakHolidayDayLink(this);
        }

        public async Task BeforeAdd(Repository repository) {
            // Accepts 0 to 127 inclusive; for example, 127 passes and 128 throws.
            if (ForDays < 0 || ForDays > 127) {
                throw new KeepException(KeepExceptionMessages.ExceedingMaximumHolidayForDaysValue,
                                        "Unable to add new HolidayDay.  ForDays must be between 0 and 128 (exclusive)");
            }

            // Locks HolidayDay for this resource instance so that concurrent adds don't both pass
            // the count check.
            var instanceLock = await repository.AquireLockForTypeAsync(ResourceInstanceId, nameof(HolidayDay), TimeSpan.FromSeconds(5), 3, TimeSpan.FromSeconds(1));

            var countOfHolidayDays = await repository.GetObjectCountByFolderAsync(this.ResourceInstanceId.ToString(), nameof(HolidayDay), false);
            // The existing count must be below 255: with 254 stored the add goes ahead and makes
            // 255, and with 255 stored it throws.
            if (countOfHolidayDays >= 255) {
                throw new KeepException(KeepExceptionMessages.ExceedingMaximumHolidayDayLimit,
                                        "Unable to add new HolidayDay.  Maximum of 255 HolidayDay has been reached");
            }

            await repository.ReleaseLockAsync(instanceLock);

            if (IsMaster) {
                var instanceTypeName = await repository.GetInstanceTypeAsync(this.InstanceScopeId.ToString());
                
                // A scope other than the resource instance itself, such as a site or area, is
                // treated as "ResourceInstance", which fails the check below unless a
                // MasterHolidayDay link exempts it.
                if (InstanceScopeId != ResourceInstanceId) {
                    instanceTypeName = "ResourceInstance"; //If this object is a Site/Area/System then it should get converted to ResourceInstance
                }
                
                Log.Debug($"{{module}} Adding a Master HolidayDay to instance type {{instanceType}}", GetType().Name, instanceTypeName);

                // A master that already carries a MasterHolidayDay link skips the instance-type
                // check.
                if (ObjectLinks.Any(x => x.Relation == "MasterHolidayDay") == false) {
                    if (instanceTypeName != "VarInstance" && instanceTypeName != "EnterpriseInstance") {
                        throw new KeepException(KeepExceptionMessages.InvalidOperation, $"Unable to create Master HolidayDays in instance type {instanceTypeName}");
                    }
                }
            }
        }

        public async Task BeforeUpdate(Repository repository) {
            if (ForDays < 0 || ForDays > 127) {
                throw new KeepException(KeepExceptionMessages.ExceedingMaximumHolidayForDaysValue, "Unable to add new HolidayDay.  ForDays must be between 0 and 128 (exclusive)");
            }

            // The stored copy from before this update, used to detect changes to IsMaster and to
            // the frozen fields.
            var beforeItem = await repository.OpenGetByIdAsync<HolidayDay>(Id);

            // IsMaster may go from false to true, but never from true to false.
            if (beforeItem.IsMaster && IsMaster == false) {
                throw new KeepException(KeepExceptionMessages.CannotChangeCardHexValue, "Unable to change IsMaster flag.  Use Delete to break any subscriptions, and then add the HolidayDay without IsMaster set");
            }

            // Promotion to master faces the same instance-type rule as BeforeAdd, but with no link
            // exemption.
            if (beforeItem.IsMaster == false && IsMaster) {
                var instanceTypeName = await repository.GetInstanceTypeAsync(this.InstanceScopeId.ToString());
                
                if (InstanceScopeId != ResourceInstanceId) {
                    instanceTypeName = "ResourceInstance"; //If this object is a Site/Area/System then it should get converted to ResourceInstance
                }

                if (instanceTypeName != "VarInstance" && instanceTypeName != "EnterpriseInstance") {
                    throw new KeepException(KeepExceptionMessages.InvalidOperation, $"Unable to create Master HolidayDays in instance type {instanceTypeName}");
                }
            }

            if (IsMaster == false) {
                // This doesn't have to check the Master link type
                return;
            }

            //Does this have a "MasterHolidayDay" link?
            if (ObjectLinks.Any(x => x.Relation == "MasterHolidayDay")) {
                // A master linked by MasterHolidayDay cannot change its name, length or date;
                // other fields still pass this hook.
                if (beforeItem.CommonName != CommonName) {
                    throw new KeepException(KeepExceptionMessages.CannotEditSubsribedHolidayDay, $"Unable to change {nameof(CommonName)} for subscribed HolidayDays");
                }

                if (beforeItem.ForDays != ForDays) {
                    throw new KeepException(KeepExceptionMessages.CannotEditSubsribedHolidayDay, $"Unable to change {nameof(ForDays)} for subscribed HolidayDays");
                }

                if (beforeItem.DayOfHoliday != DayOfHoliday) {
                    throw new KeepException(KeepExceptionMessages.CannotEditSubsribedHolidayDay, $"Unable to change {nameof(DayOfHoliday)} for subscribed HolidayDays");
                }
            }
            else {
                // An unlinked master hands itself to UpdateLinkedHolidayDays once the checks have
                // passed.
                await repository.UpdateLinkedHolidayDays(this);
            }
        }

        /// <summary>
        /// Two days are equal when ForDays and DayOfHoliday match, regardless of Id, name or master
        /// flag; GetHashCode hashes the same pair, so equal days hash alike.
        /// </summary>
        public bool Equals(HolidayDay other) {
            if (other == null) {
                return false;
            }

            if (other.ForDays != ForDays) {
                return false;
            }

            if (other.DayOfHoliday != DayOfHoliday) {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj) {
            return Equals(obj as HolidayDay);
        }

        public override int GetHashCode() {
            return (ForDays, DayOfHoliday).GetHashCode();
        }
    }
}
