/*
 * Manages users' access codes on top of the shared smart-product controller. Lookups filter the
 * reservoir's codes by user, user id or user group. Validation checks a user's edited codes
 * against the codes of other users. Persistence deletes flagged codes, alters stored ones and
 * inserts new ones, where a code whose Id is Int32.MinValue counts as not yet stored. SetUser
 * needs a filled user reservoir, because it swaps each code's User for the instance found there by
 * DBKey; most user-based lookups here skip codes whose User is null.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class AccessCodeCtl : SmartProductCtl
    {

        #region Constructor
        public AccessCodeCtl(AccessCodeFactory smartFactory, AccessCodeReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        #endregion

        /// <summary>
        /// Casts with as, so this yields null if a different reservoir type was set.
        /// </summary>
        internal AccessCodeReservoir GetReservoir()
        {
            return smartReservoir as AccessCodeReservoir;
        }


        #region Clone

        /// <summary>
        /// Builds a new list holding one AccessCode.Clone result per code of the user, so changing
        /// the list leaves the reservoir's list alone; a user without codes gives an empty list.
        /// </summary>
        internal List<AccessCode> CloneList(User cloneUser)
        {
            List<AccessCode> accessCodesClone = new List<AccessCode>();

            List<AccessCode> accessCodes = GetAccessCodes(cloneUser);
            foreach (AccessCode accessCode in accessCodes)
            {
                accessCodesClone.Add(AccessCode.Clone(accessCode));
            }
            return accessCodesClone;
        }
        #endregion


        internal void SetUser(UserReservoir userReservoir)
        {
            foreach (AccessCode accessCode in GetReservoir().GetSmartProducts())
            {
                if (accessCode.User != null)
                {
                    // Rebinds by DBKey so the code refers to the user-reservoir instance rather
                    // than the user object it was loaded with.
                    accessCode.SetUser(userReservoir.GetSmartProduct(accessCode.User.DBKey));
                }
                // Checked after the rebinding, so this catches both codes loaded without a user
                // and codes whose lookup left User null.
                if (accessCode.User == null)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "AccessCodeCtl.SetUser: Daten konnte nicht geladen werden", accessCode);
                }
            }
        }

        #region Check

        /// <summary>
        /// True when some code has the same user Id and a string that CompareTo (a
        /// culture-sensitive comparison) reports as equal.
        /// </summary>
        public bool CheckUserAndCodeExist(User user, string code)
        {
            return GetReservoir().GetSmartProducts()
                .Find(x => x.User != null && x.User.Id == user.Id && x.Code.CompareTo(code) == 0) != null;
        }

        /// <summary>
        /// Searches the codes of all users, including codes with no user.
        /// </summary>
        public bool CheckCodeExist(string code)
        {
            return GetReservoir().GetSmartProducts().Find(x => x.Code.CompareTo(code) == 0) != null;
        }


        #endregion 

        #region Delete

        internal void DeleteAccessCodes(User user)
        {
            // Iterates a copied array of the user's codes, so deletions that change the reservoir
            // don't affect the loop.
            foreach (AccessCode accessCode in GetAccessCodes(user).ToArray())
            {
                Delete(accessCode);
            }
        }

        #endregion

        #region get list


        public List<AccessCode> GetAccessCodes(User user)
        {
            return GetAccessCodes(user.Id);
        }

        internal AccessCode GetOrCreateAdminAccessCode()
        {
            // Looks up the codes of the fixed user id 9000. Exactly one code is returned as it is,
            // more than one is logged as an error and gives null, and none leads to a new code.
            List<AccessCode> accessCodes = GetAccessCodes(9000);
            if (accessCodes.Count == 1)
            {
                return accessCodes[0];
            }
            if (accessCodes.Count > 1)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "AccessCodeCtl.GetOrCreateAdminAccessCode(): mehr als ein PIN-Code für den Systemadministrator gefunden.");
                return null;
            }
            // neuen anlegen
            AccessCode accessCode = new AccessCode(Int32.MinValue);
            // The new code gets user 9000 from the user controller and the code "0000"; its Id
            // stays Int32.MinValue until Insert.
            accessCode.SetUser(GetDataLoader().GetUserCtl().GetUser(9000));
            accessCode.Code = "0000";
            Insert(accessCode);

            return accessCode;
        }




        #endregion


        #region 
        /// <summary>
        /// Adds errors to the container and does not stop early. Codes containing '*' are skipped.
        /// Every other code gets one error if another user already has the same code, naming the
        /// first such user, and one error if it is shorter than 4 characters. For example, "12"
        /// held by another user yields two errors. The user's own codes are not compared with each
        /// other.
        /// </summary>
        internal void ValidateCodesForUser(List<AccessCode> accessCodes, User user, TaltanorMessageContainer taltanorMessageContainer)
        {
            foreach (AccessCode accessCode in accessCodes)
            {
                if (accessCode.Code.Contains("*"))
                    continue;

                var query = GetReservoir().GetSmartProducts().Where(x => x.User != null && x.User.Id != user.Id && accessCode.Code.Equals(x.Code)).Select(x => x.User);
                User userx = query.FirstOrDefault();
                if (userx != null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.Error_KeyCodeAlredyUsed.Replace("{0}", accessCode.Code).Replace("{1}", userx.DisplayMember));
                }
                if (accessCode.Code.Length < 4)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MinCharLength.Replace("{0}", accessCode.Code).Replace("{1}", "4"));
                }

            }
        }

        /// <summary>
        /// Deletes the entries of markedForDelete that carry DeleteMeFlag first. Then a stored code
        /// (Id not Int32.MinValue) is altered. A new code that the same user already has only adds
        /// a warning and is skipped. Any other new code is inserted.
        /// </summary>
        internal bool PersistForUser(List<AccessCode> accessCodes, List<AccessCode> markedForDelete, TaltanorMessageContainer taltanorMessageContainer)
        {
            bool success = true;
            foreach (AccessCode accessCode in markedForDelete)
            {
                if (accessCode.DeleteMeFlag)
                {
                    // &= keeps the loop going after a failure; the result is false if any delete,
                    // alter or insert returned false.
                    success &= Delete(accessCode);
                }
            }
            foreach (AccessCode accessCode in accessCodes)
            {
                if (accessCode.Id != Int32.MinValue)
                {
                    success &= Alter(accessCode);
                    continue;
                }
                if (CheckUserAndCodeExist(accessCode.User, accessCode.Code))
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.ValueAlredyExistsFor.Replace("{0}", accessCode.Code).Replace("{1}", accessCode.User.DisplayMember));
                    continue;
                }
                success &= Insert(accessCode);
            }
            return success;
        }
        #endregion

        #region Helper - get

        /// <summary>
        /// Compares groups with Equals and skips codes whose user or user group is null.
        /// </summary>
        internal List<AccessCode> GetAccessCodes(UserGroup userGroup)
        {
            return GetReservoir().GetSmartProducts().Where(x => x.User != null && x.User.UserGroup != null && x.User.UserGroup.Equals(userGroup)).ToList();
        }

        internal List<AccessCode> GetAccessCodesWithUser()
        {
            return GetReservoir().GetSmartProducts().Where(x => x.User != null).ToList();
        }

        /// <summary>
        /// Copies the matches into a new list, so callers may add or remove entries without
        /// touching the reservoir.
        /// </summary>
        public List<AccessCode> GetAccessCodes(int userId)
        {
            List<AccessCode> accessCodesOfUser = new List<AccessCode>();
            IEnumerable<AccessCode> accessCodes = GetReservoir().GetSmartProducts().Where(x => x.User != null && x.User.Id == userId);
            foreach (AccessCode accessCode in accessCodes)
            {
                accessCodesOfUser.Add(accessCode);
            }
            return accessCodesOfUser;
        }


        /// <summary>
        /// Writes each code followed by the delimiter, so the result ends with one. For example,
        /// "1234" and "5678" with ';' give "1234;5678;", and a user without codes gives an empty
        /// string.
        /// </summary>
        internal string GenerateExport(User user, char delimiter)
        {
            StringWriter sw = new StringWriter();
            IEnumerable<AccessCode> accessCodes = GetReservoir().GetSmartProducts().Where(x => x.User != null && x.User.Id == user.Id);
            foreach (AccessCode accessCode in accessCodes)
            {
                sw.Write(accessCode.Code);
                sw.Write(delimiter);
            }
            return sw.ToString();
        }
        #endregion
    }
}
