/*
 * Manages the links between scale doors and users, held per module in a reservoir. After loading,
 * SetScaleDoor and SetUser replace each link's ScaleDoor or User with the instance found by DBKey
 * in the matching reservoir. When no instance is found, they log a serious error together with a
 * suggested delete statement. The lookup methods filter the module's links by the DBKey of the
 * door, the user or both. PersistForScaleDoor decides for each link whether to delete it or write
 * it back, based on the door's work mode.
 */
using ObsaTra.Model.DataFactory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;


namespace ObsaTra.Model.DataCtl
{
    public class ScaleDoorUserCtl : SmartProductCtl
    {
        /// <summary>
        /// Both calls are required before use: GetReservoir casts the inherited smartReservoir
        /// field, and the error paths in SetScaleDoor and SetUser read smartFactory.
        /// </summary>
        public ScaleDoorUserCtl(ScaleDoorUserFactory smartFactory, ScaleDoorUserReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ScaleDoorUserReservoir GetReservoir()
        {
            // The as-cast yields null if the inherited reservoir is of another type, so every
            // caller in this class would then fail on its first member access.
            return smartReservoir as ScaleDoorUserReservoir;
        }

        /// <summary>
        /// Only links of the given module are resolved. Links whose ScaleDoor is null are skipped.
        /// A link whose door is not found keeps its existing ScaleDoor reference and is only
        /// logged.
        /// </summary>
        internal void SetScaleDoor(short moduleNr, ScaleDoorReservoir scaleDoorReservoir)
        {
            foreach (ScaleDoorUser scaleDoorUser in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (scaleDoorUser.ScaleDoor != null)
                {
                    ScaleDoor sd = scaleDoorReservoir.GetSmartProduct(scaleDoorUser.ScaleDoor.DBKey, true);
                    if (sd != null)
                    {
                        scaleDoorUser.SetScaleDoor(sd);
                    }
                    else
                    {
                        // The solution text is a delete statement for the orphaned row, built from
                        // the user and door ids, plus the module's config connection string; User
                        // may be null here, hence the null-conditional read.
                        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS,
                            "ScaleDoor für ScaleDoorUser konnte nicht geladen werden.",
                            "DELETE FROM ScaleDoorUsers WHERE UserId  = " + scaleDoorUser.User?.Id +
                            " AND ScaleDoorId  = " + scaleDoorUser.ScaleDoor.Id,
                            smartFactory.GetConnectionString(scaleDoorUser.ModuleNr, DbId.CONFIG_MODULE));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SetScaleDoor for the User side: links without a User are skipped, and unresolved
        /// ones keep their existing reference and are logged.
        /// </summary>
        internal void SetUser(short moduleNr, UserReservoir userReservoir)
        {
            foreach (ScaleDoorUser scaleDoorUser in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (scaleDoorUser.User != null)
                {
                    User sd = userReservoir.GetSmartProduct(scaleDoorUser.User.DBKey, true);
                    if (sd != null)
                    {
                        scaleDoorUser.SetUser(sd);
                    }
                    else
                    {
                        // Here the ScaleDoor side may be null, so its id is read
                        // null-conditionally while User is known to be non-null.
                        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS,
                            "Article für ScaleDoorUser konnte nicht geladen werden.",
                            "DELETE FROM ScaleDoorUsers WHERE keyId = " + scaleDoorUser.User.Id +
                            " AND articleId = " + scaleDoorUser.ScaleDoor?.Id,
                            smartFactory.GetConnectionString(scaleDoorUser.ModuleNr, DbId.CONFIG_MODULE));
                    }
                }
            }
        }

        internal ScaleDoorUser GetScaleDoorUser(ScaleDoor scaleDoor, User user)
        {
            // Searches only the links of the door's module; scaleDoor is dereferenced here before
            // the overload's null check runs.
            return GetScaleDoorUser(scaleDoor, user, GetReservoir().GetSmartProducts(scaleDoor.ModuleNr));
        }

        internal ScaleDoorUser GetScaleDoorUser(ScaleDoor scaleDoor, User user, List<ScaleDoorUser> scaleDoorUsers)
        {
            if (user == null || scaleDoor == null)
            {
                return null;
            }
            // Door and user are compared by DBKey, not by reference, and links with a missing door
            // or user never match; when several links match, the first in list order is returned.
            List<ScaleDoorUser> resDoorUsers = scaleDoorUsers.Where(x => x.ScaleDoor != null && x.User != null
                && x.ScaleDoor.DBKey.Equals(scaleDoor.DBKey) && x.User.DBKey.Equals(user.DBKey)).ToList();
            if (resDoorUsers.Count == 0)
            {
                return null;
            }
            return resDoorUsers[0];
        }

        internal List<ScaleDoorUser> GetScaleDoorUsers(ScaleDoor scaleDoor)
        {
            // Null yields a new empty list; otherwise FindAll also returns a new list, so adding
            // or removing items does not change the reservoir's own list.
            if (scaleDoor == null)
            {
                return new List<ScaleDoorUser>();
            }
            List<ScaleDoorUser> resLocks = GetReservoir().GetSmartProducts(scaleDoor.ModuleNr).
                FindAll(x => x.ScaleDoor != null && x.ScaleDoor.DBKey.Equals(scaleDoor.DBKey));
            return resLocks;
        }

        internal List<ScaleDoorUser> GetScaleDoorUsers(User key)
        {
            if (key == null)
            {
                return new List<ScaleDoorUser>();
            }
            return GetReservoir().GetSmartProducts(key.ModuleNr).
                FindAll(x => x.User != null && x.User.DBKey.Equals(key.DBKey));
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen ScaleDoorUser ", smartProduct);
            ScaleDoorUser scaleDoorUser = (ScaleDoorUser)smartProduct;
            return base.Delete(scaleDoorUser, preReporting);
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        internal void PersistForScaleDoor(ScaleDoorWorkModeEnum mode, List<ScaleDoorUser> scaleDoorUsers)
        {
            foreach (ScaleDoorUser scaleDoorUser in scaleDoorUsers)
            {
                // A link is deleted when the mode supports no user mapping at all, or when it is
                // flagged for deletion and already has a database key. Every other link goes to
                // Alter, including a flagged link with an empty key. Example: in a mode without
                // mapping, all links are deleted regardless of their flags.
                if (!MuxScaleDoor.SupportsUserMapping(mode) || (scaleDoorUser.DeleteMeFlag && !scaleDoorUser.DBKey.IsEmpty))
                {
                    Delete(scaleDoorUser);
                }
                else
                {
                    Alter(scaleDoorUser);
                }
            }
        }
    }
}
