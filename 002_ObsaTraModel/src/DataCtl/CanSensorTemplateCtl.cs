/*
 * Looks up CAN sensor templates held in a CanSensorTemplateReservoir by their integer Type, which
 * is compared with the int value of SensorTypeEnum. Lookups either require an exact type match or
 * fall back to a class-level template. Template names are also given as display names for sensor
 * types.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class CanSensorTemplateCtl : SmartProductCtl
    {
        public CanSensorTemplateCtl(CanSensorTemplateFactory smartFactory, CanSensorTemplateReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CanSensorTemplateReservoir GetReservoir()
        {
            return smartReservoir as CanSensorTemplateReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Exact match only: returns the first template in reservoir order with this type, or null.
        /// </summary>
        internal CanSensorTemplate GetTemplate(SensorTypeEnum sensorTypeEnum)
        {
            return GetReservoir().GetSmartProducts().Where(x => x.Type == (int)sensorTypeEnum).FirstOrDefault();
        }

        /// <summary>
        /// A newly created template only has its Type set and is not put into the reservoir here.
        /// </summary>
        internal CanSensorTemplate GetTemplateOrNew(SensorTypeEnum sensorTypeEnum)
        {
            CanSensorTemplate canSensorTemplate= GetReservoir().GetSmartProducts().Where(x => x.Type == (int)sensorTypeEnum).FirstOrDefault();
            if(canSensorTemplate==null)
            {
                canSensorTemplate = new CanSensorTemplate();
                canSensorTemplate.Type = (int)sensorTypeEnum;
            }
            return canSensorTemplate;
        }

        /// <summary>
        /// An exact type match returns at once; otherwise the result is the class-level template:
        /// VOLT_ANY for sensor types below NUMBER_ANY, NUM_0_100_ANY for the rest. If several such
        /// templates exist, the last one met wins, and null is returned if neither exists.
        /// </summary>
        internal CanSensorTemplate GetTemplate(CanSensor canSensor)
        {
            CanSensorTemplate classLevelTemplate = null;
            int sensorTypeInt= (int)canSensor.SensorTypeEnum;
            foreach (CanSensorTemplate canSensorTemplate in GetReservoir().GetSmartProducts())
            {
                if (canSensorTemplate.Type == sensorTypeInt)
                    return canSensorTemplate;
                if (canSensorTemplate.Type == (int)SensorTypeEnum.VOLT_ANY && sensorTypeInt < (int)SensorTypeEnum.NUMBER_ANY)
                    classLevelTemplate = canSensorTemplate;
                else if (canSensorTemplate.Type == (int)SensorTypeEnum.NUM_0_100_ANY && sensorTypeInt >= (int)SensorTypeEnum.NUMBER_ANY)
                    classLevelTemplate = canSensorTemplate;
            }
            return classLevelTemplate;
        }

        /// <summary>
        /// Uses the exact-match lookup through the data loader's template controller, with no
        /// class-level fallback. When no template is found it puts "SensorTypeEnum " and the
        /// numeric type into the {0} slot of the missing-thing text, for example "SensorTypeEnum
        /// 7".
        /// </summary>
        internal string GetSensorTypeName(SensorTypeEnum sensorTypeEnum)
        {
            CanSensorTemplate canSensorTemplate = GetDataLoader().GetCanSensorTemplateCtl().GetTemplate(sensorTypeEnum);

            if (canSensorTemplate != null)
                return canSensorTemplate.Name;
            else
                return Ausgabetexte.MissingThing_i.Replace("{0}", "SensorTypeEnum " +  ((int)sensorTypeEnum).ToString());
        }
    }
}
