/*
 * Prepares PouringDevice objects. Both FirstInit and NextInit end in ForecastSettings, which sets
 * fixed timing defaults and attaches a newly built Device initialized through InitializerDevice.
 * InitUpdate and Clone copy data between pouring devices.
 */
using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    internal class InitializerPouringDevice : RememberingInitializer
    {
        internal const bool DefaultAeration = true;

        internal override Type TargetType
        {
            get
            {
                return typeof(PouringDevice);
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            PouringDevice pouringDevice = smartProduct as PouringDevice;
            ForecastSettings(pouringDevice);
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            PouringDevice pouringDevice = smartProduct as PouringDevice;
            PouringDevice initPouringDevice = initData as PouringDevice;
            pouringDevice.Update(initPouringDevice);
            // Because ForecastSettings runs after Update, the template's start delay, heel
            // correction, pause, aeration and device are replaced by the defaults.
            ForecastSettings(pouringDevice);
        }

        internal void ForecastSettings(PouringDevice clonePouringDevice)
        {
            clonePouringDevice.StartDelayMs = 500;
            clonePouringDevice.HeelCorrectionMs = 200;
            clonePouringDevice.PauseMs = 1000;
            clonePouringDevice.Aeration = DefaultAeration;

            // hack to load the FirstInit of Device
            InitializerDevice initializerDevice = new InitializerDevice();
            // A new Device in the same module with protocol POURER_CNC_FREEHAND gets, through
            // InitializerDevice.ForecastSettings, the description "New PouringDevice", a timeout
            // of 1000 ms and Mode INVALID.
            Data.Device device = new Device(clonePouringDevice.ModuleNr);
            device.Protocol = DeviceProtocolEnum.POURER_CNC_FREEHAND;
            initializerDevice.FirstInit(device);
            clonePouringDevice.SetDevice(device);
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            PouringDevice oldPouringDevice = oldInit as PouringDevice;
            PouringDevice newPouringDevice = newInit as PouringDevice;
            oldPouringDevice.Update(newPouringDevice);
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return PouringDevice.Clone(smartProduct as PouringDevice);
        }
    }
}
