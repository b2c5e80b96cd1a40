/*
 * Keeps drink article groups of two types, POOL and PRODUCT, and ties drink articles to them.
 * Lookups by number or name fall back to the type's not-assigned group. Assigning and unassigning
 * both end in SetGroup. SetGroup clones the article held by the DrinkArticleCtl reservoir, sets
 * the field that matches the group type and passes the clone to DrinkArticleCtl.Update. Deleting a
 * group first detaches the articles that point to it, and new groups take the lowest free number
 * from 1000 up.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class DrinkArticleGroupsCtl : SmartProductCtl
    {
        public DrinkArticleGroupsCtl(DrinkArticleGroupsFactory smartFactory, DrinkArticleGroupsReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal DrinkArticleGroupsReservoir GetReservoir()
        {
            return this.smartReservoir as DrinkArticleGroupsReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        /// <summary>
        /// The not-assigned group of a type has number 10000 plus the enum's integer value, so a
        /// value of 1 gives 10001. A stored group with that number is returned; otherwise a group
        /// with id -1 is built here and is not added to the reservoir.
        /// </summary>
        internal DrinkArticleGroup NotAssigned(DrinkArticleGroupTypeEnum drinkArticleGroupEnum)
        {
            int nextFreeNumber = 10000 + (int)drinkArticleGroupEnum;
            DrinkArticleGroup group = this.GetReservoir().GetSmartProduct(drinkArticleGroupEnum, nextFreeNumber);
            if (group == null)
            {
                group = new DrinkArticleGroup(-1);
                group.Name = Ausgabetexte.NotAssigned;
                group.Number = nextFreeNumber;
                group.Type = drinkArticleGroupEnum;
            }
            return group;
        }

        /// <summary>
        /// Never consults the reservoir; it always returns a new group whose id and number are both
        /// -1.
        /// </summary>
        internal DrinkArticleGroup NotAssignedMinusOne(DrinkArticleGroupTypeEnum drinkArticleGroupEnum)
        {
            return new DrinkArticleGroup(-1)
            {
                Name = Ausgabetexte.NotAssigned,
                Number = -1,
                Type = drinkArticleGroupEnum
            };
        }

        /// <summary>
        /// Never returns null, since a number with no matching group yields the type's not-assigned
        /// group.
        /// </summary>
        internal DrinkArticleGroup GetDrinkArticleGroup(DrinkArticleGroupTypeEnum drinkArticleGroupEnum, int number)
        {
            return this.GetReservoir().GetSmartProduct(drinkArticleGroupEnum, number) ?? this.NotAssigned(drinkArticleGroupEnum);
        }

        internal DrinkArticleGroup GetDrinkArticleGroup(DrinkArticleGroupTypeEnum drinkArticleGroupEnum, string name)
        {
            return this.GetReservoir().GetSmartProduct(drinkArticleGroupEnum, name) ?? this.NotAssigned(drinkArticleGroupEnum);
        }

        /// <summary>
        /// Only POOL groups are returned; PRODUCT groups are left out.
        /// </summary>
        internal IEnumerable<DrinkArticleGroup> GetDrinkArticleGroups()
        {
            return this.GetReservoir().GetSmartProducts().Where(x => x.Type == DrinkArticleGroupTypeEnum.POOL);
        }

        internal DrinkArticleGroup GetGroupId(DrinkArticleGroupTypeEnum drinkArticleGroupEnum, int number, DrinkArticleGroup falback)
        {
            DrinkArticleGroup group = this.GetDrinkArticleGroup(drinkArticleGroupEnum, number);
            if (group == null)
            {
                return falback;
            }
            return group;
        }

        /// <summary>
        /// Numbers are unique per type only, so a number can be taken for POOL and still be free
        /// for PRODUCT.
        /// </summary>
        internal bool IsNumberAvailable(DrinkArticleGroupTypeEnum drinkArticleGroupEnum, int number)
        {
            return this.GetReservoir().GetSmartProduct(drinkArticleGroupEnum, number) == null;
        }

        /// <summary>
        /// Weist einen Artikel einer neuen Gruppe innerhalb der selben Gruppenart der 
        /// ausgewählten Gruppe (POOL oder PRODUCT) zu.
        /// </summary>
        internal bool AssignArticle(DrinkArticle drinkArticle, DrinkArticleGroup drinkArticleGroup)
        {
            if (drinkArticleGroup == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "AssignArticle ohne Gruppe aufgerufen.", drinkArticle);
                return false;
            }

            // The reservoir's instance with the same DBKey is preferred over the passed object,
            // and that group's own Type decides which article field is set.
            DrinkArticleGroup group = this.GetReservoir().GetSmartProduct(drinkArticleGroup.DBKey, false) ?? drinkArticleGroup;
            return this.SetGroup(drinkArticle, group.Type, group);
        }

        /// <summary>
        /// Weist den Artikel der NoDrinkArticleGroup zu.
        /// </summary>
        internal bool UnassignArticle(DrinkArticle drinkArticle, DrinkArticleGroupTypeEnum drinkArticleGroupEnum)
        {
            // A null group makes SetGroup store the empty value for the type: the
            // NoDrinkArticleGroup placeholder for POOL, -1 for PRODUCT.
            return this.SetGroup(drinkArticle, drinkArticleGroupEnum, null);
        }

        /// <summary>
        /// Returns false without updating when the article is null, is not found in the
        /// DrinkArticleCtl reservoir by DBKey, or the type is neither POOL nor PRODUCT; otherwise
        /// it returns what DrinkArticleCtl.Update returns.
        /// </summary>
        private bool SetGroup(DrinkArticle drinkArticle, DrinkArticleGroupTypeEnum drinkArticleGroupEnum, DrinkArticleGroup drinkArticleGroup)
        {
            if (drinkArticle == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetGroup ohne Artikel aufgerufen.");
                return false;
            }

            DrinkArticleCtl drinkArticleCtl = this.GetDataLoader().GetDrinkArticleCtl();

            DrinkArticle reservoirArticle = drinkArticleCtl.GetReservoir().GetSmartProduct(drinkArticle.DBKey, false);
            if (reservoirArticle == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetGroup: Artikel nicht im Reservoir gefunden.", drinkArticle);
                return false;
            }

            // The change is made on a clone of the reservoir's article, never on the object the
            // caller passed in.
            DrinkArticle tmpArticle = DrinkArticle.Clone(reservoirArticle);
            switch (drinkArticleGroupEnum)
            {
                case DrinkArticleGroupTypeEnum.POOL:
                    tmpArticle.DrinkArticleGroup = drinkArticleGroup ?? SysPlaceholder.NoDrinkArticleGroup;
                    break;
                case DrinkArticleGroupTypeEnum.PRODUCT:
                    tmpArticle.ProductGroupId__obsolete = drinkArticleGroup?.Id ?? -1;
                    break;
                default:
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetGroup: unbekannter Gruppentyp " + drinkArticleGroupEnum.ToString(), drinkArticle);
                    return false;
            }

            return drinkArticleCtl.Update(tmpArticle, tmpArticle.DBKey);
        }

        /// <summary>
        /// With a preReporting queue nothing is changed: each affected article only adds a line,
        /// and the queue is passed on to the base deletion. Without a queue, the articles are
        /// updated before the group itself is deleted.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen DrinkArticle ", smartProduct);
            DrinkArticleGroup group = (DrinkArticleGroup)smartProduct;
            foreach (DrinkArticle drinkArticle in this.GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProducts())
            {
                if (group.Type == DrinkArticleGroupTypeEnum.POOL && drinkArticle.DrinkArticleGroup.Id == group.Id)
                {
                    if (preReporting != null)
                    {
                        preReporting.Add("UPDATE Item " + drinkArticle.Name + " --> BeverageGroupId = -1");
                    }
                    else
                    {
                        drinkArticle.DrinkArticleGroup = SysPlaceholder.NoDrinkArticleGroup;
                        this.GetDataLoader().GetDrinkArticleCtl().Update(drinkArticle, drinkArticle.DBKey);
                    }
                }

                // PRODUCT references are cleared only while the major version is below 65.
                if (this.GetDataLoader().GetMajorVersion() < 65
                    && group.Type == DrinkArticleGroupTypeEnum.PRODUCT && drinkArticle.ProductGroupId__obsolete == group.Id)
                {
                    if (preReporting != null)
                    {
                        preReporting.Add("UPDATE Item " + drinkArticle.Name + "  --> ProductGroupId = -1");
                    }
                    else
                    {
                        drinkArticle.ProductGroupId__obsolete = -1;
                        this.GetDataLoader().GetDrinkArticleCtl().Update(drinkArticle, drinkArticle.DBKey);
                    }
                }
            }
            return base.Delete(group, preReporting);
        }

        /// <summary>
        /// The group is built but not inserted. Passing reservedNumbers keeps groups that are
        /// created in a row, before any of them is saved, from getting the same number.
        /// </summary>
        internal DrinkArticleGroup CrtNextGroup(DrinkArticleGroupTypeEnum type, string name, IEnumerable<int> reservedNumbers = null)
        {
            return new DrinkArticleGroup
            {
                Type = type,
                Number = this.GetNextFreeNumber(1000, type, reservedNumbers),
                Name = name,
                Deleteable = true
            };
        }

        /// <summary>
        /// With start 1000 and used numbers 1000, 1001 and 1003, lastValue goes 999, 1000, 1001.
        /// The gap before 1003 then ends the loop and 1002 is returned. With no numbers used, 1000
        /// is returned.
        /// </summary>
        private int GetNextFreeNumber(int startNumber, DrinkArticleGroupTypeEnum drinkArticleGroupEnum, IEnumerable<int> reservedNumbers = null)
        {
            int lastValue = startNumber - 1;
            IEnumerable<int> list = this.GetReservoir().GetSmartProducts().Where(x => x.Type == drinkArticleGroupEnum).Select(x => x.Number);
            if (reservedNumbers != null)
            {
                list = list.Concat(reservedNumbers);
            }

            // Sorting is needed because each number is only compared with the previous one. The
            // filter keeps a number below startNumber from pulling lastValue back down.
            foreach (int num in list.Where(n => n >= startNumber).Distinct().OrderBy(n => n).ToList())
            {
                if (num - lastValue > 1)
                {
                    break;
                }
                lastValue = num;
            }
            return lastValue + 1;
        }
    }
}
