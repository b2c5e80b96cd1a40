using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class UserCtl : SmartProductCtl
    {
        public UserCtl(UserFactory smartFactory, UserReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        #region Getter/Setter
        internal UserReservoir GetReservoir()
        {
            return this.smartReservoir as UserReservoir;
        }
        #endregion

        #region Public Methoden
        internal void SetUserGroup(UserGroupReservoir userGroupReservoir)
        {
            // Each user's group is replaced by the reservoir instance with the same key. If that
            // changes CustomName, the user is saved back.
            foreach (User user in GetReservoir().GetSmartProducts())
            {
                if (user.UserGroup != null)
                {
                    string oldCustomName = user.CustomName;
                    user.SetUserGroup(userGroupReservoir.GetSmartProduct(user.UserGroup.DBKey, true));
                    if (user.CustomName != null && !user.CustomName.Equals(oldCustomName))
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "CustomName von User wurde korrigiert", user);
                        this.Update(user, user.DBKey);
                    }
                }
                // Checked after the replacement, so it also catches a lookup that returned null.
                if (user.UserGroup == null)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "UserGroup für User konnte nicht geladen werden.", user);
                }
            }
        }

        // Finds the next free user ID, starting from the given number
        internal int GetNextFreeId(int startNumber)
        {
            // Ids below the start are ignored; sorting makes the first gap the lowest free id.
            List<int> ids = GetReservoir().GetSmartProducts()
                                            .Select(u => u.Id)
                                            .Where(id => id >= startNumber)
                                            .OrderBy(id => id)
                                            .ToList();

            int candidate = startNumber;

            foreach (int id in ids)
            {
                // Skip if candidate is a reserved ID
                while (MuxUser.IsReservedId(candidate))
                {
                    candidate++;
                    if (candidate > 9999)
                        return int.MaxValue;
                }

                if (id > candidate)
                {
                    // Found a gap at candidate that is not reserved
                    break;
                }
                else if (id == candidate)
                {
                    // Move to next possible candidate
                    candidate = id + 1;
                    // Continue to top of loop to handle reserved IDs and next gap check
                }
                // If id < candidate, continue
            }

            // Ensure candidate is not a reserved ID
            while (MuxUser.IsReservedId(candidate))
            {
                candidate++;
                if (candidate > 9999)
                    return int.MaxValue;
            }

            // Ids end at 9999; int.MaxValue means no free id was found.
            return candidate <= 9999 ? candidate : int.MaxValue;
        }

        // Gets the user by group
        internal List<User> GetUserByGroups(List<UserGroup> userGroups)
        {
            List<User> users = new List<User>();
            foreach (User user in GetReservoir().GetSmartProducts())
            {
                // Groups are matched by Id, not by instance.
                if (user.UserGroup != null && userGroups.Find(x => x.Id == user.UserGroup.Id) != null)
                {
                    users.Add(user);
                }
            }
            return users;
        }

        //Gets the user by group for assignment.
        internal List<User> GetAssignableUsers(List<UserGroup> userGroups)
        {
            // These five ids are left out of assignment.
            return GetUserByGroups(userGroups).Where(x => x.Id != 993 && x.Id != 994 && x.Id != 995 && x.Id != 996 && x.Id != 997).ToList();
        }

        //Gibt die User zurück, welche bearbeitet werden können (aus allen sichtbaren Usergruppen
        //und kein Masteruser)
        internal List<User> GetUserToEdit()
        {
            return GetUserToEdit(DataLoaderFactory.Instance.GetDataLoader().GetUserGroupCtl().GetUserGroupDisplayable());
        }

        //Gibt die User zurück, welche bearbeitet werden können (aus einer UserGroupList und
        //kein Masteruser)
        private List<User> GetUserToEdit(List<UserGroup> validGroups)
        {
            // Contains compares UserGroup objects with Equals, not by Id.
            return GetReservoir().GetSmartProducts().Where(x => validGroups.Contains(x.UserGroup) && x.Id != 9999).ToList();
        }

        public User GetUser(int id)
        {
            return GetReservoir().GetSmartProduct(new DBKey(0, id), true);
        }

        public User GetNoUserUsed()
        {
            // Placeholder for "no user" with -1 fields and group int.MinValue. It is not stored.
            User user = new User
            {
                CustomName = Ausgabetexte.Keiner,
                Id = -1,
                Team = -1,
                BillingGroup = -1
            };
            user.SetUserGroup(new UserGroup(int.MinValue));
            return user;
        }
        #endregion

        #region Overrides
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen User ", smartProduct);
            User user = (User)smartProduct;

            // A user's access codes are deleted before the user.
            foreach (AccessCode accessCode in this.GetDataLoader().GetAccessCodeCtl().GetAccessCodes(user))
            {
                this.GetDataLoader().GetAccessCodeCtl().Delete(accessCode, preReporting);
            }

            return base.Delete(user, preReporting);
        }
        #endregion

        #region Export
        // Erstellt die Kopfzeile für die Export-Datei basierend auf dem verwendeten Trennzeichen
        internal string GetExportHeader(char delimiter)
        {
            return Ausgabetexte.UserId + delimiter + Ausgabetexte.Name + delimiter + Ausgabetexte.UserGroup
                + delimiter + Ausgabetexte.Team + delimiter + Ausgabetexte.Delete + delimiter + Ausgabetexte.BillingGroup + delimiter + Ausgabetexte.KeyCodes;
        }

        // Erzeugt eine einzelne Exportzeile für einen Benutzer
        private string GetExportRow(User user, char delimiter)
        {
            string seperator = delimiter.ToString();
            return user.Id.ToString()
                + seperator + user.CustomName
                + seperator + user.UserGroup.Id.ToString()
                + seperator + user.Team.ToString()
                + seperator + user.Deletable.ToString()
                + seperator + user.BillingGroup.ToString()
                + seperator + this.GetDataLoader().GetAccessCodeCtl().GenerateExport(user, '|');
        }

        // Erzeugt die gesamte Exportdatei mit allen Benutzerdaten
        internal List<string> GenerateExport()
        {
            List<string> result = new();
            char delimiter = ';'; // Verwendetes Trennzeichen

            // Kopfzeile erzeugen
            string header = GetExportHeader(delimiter);

            // Kopfzeilen parsen und in die Ergebnisliste einfügen
            result.Add(header);

            // Jede User-Zeile parsen und in die Ergebnisliste einfügen
            foreach (User user in this.GetUserToEdit())
            {
                result.Add(this.GetExportRow(user, delimiter));
            }

            // Das Ergebnis zurückgeben
            return result;
        }
        #endregion
    }
}
