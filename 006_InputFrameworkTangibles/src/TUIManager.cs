using System;
using System.Collections.Generic;
using System.Windows;

using InputFramework.DeviceDriver;

using mil.conoto;

namespace InputFramework.Tangibles
{
    /// <summary>
    /// Publisher for tangible interaction events.
    /// </summary>
    public class TUIManager
    {
        /// <summary>
        /// Singleton Instance
        /// </summary>
        private static TUIManager sInstance;
        /// <summary>
        /// List of tangibles and their event handler this manager works with.
        /// </summary>
        private Dictionary<string, TangibleHandlerManagerBase> mTUIList;
        /// <summary>
        /// List of created TUIPointDevices
        /// </summary>
        private Dictionary<InputFramework.DeviceDriver.DeviceUID, TUIPointDevice> mPenList;
        /// <summary>
        /// Conoto HitEngine
        /// </summary>
        private ConotoElementManager mConotoManager;
        /// <summary>
        /// Conoto Interpreter
        /// </summary>
        private ConotoConvert mConotoConvert;
        /// <summary>
        /// Our Evmetix DeviceDriver
        /// </summary>
        private EvmetixServiceDeviceDriver mDriver;

        /// <summary>
        /// Singleton
        /// </summary>
        private TUIManager()
        {
            mPenList = new Dictionary<DeviceUID, TUIPointDevice>();
            mConotoManager = new ConotoElementManager();
            mConotoConvert = new ConotoConvert(mConotoManager);
            mTUIList = new Dictionary<string, TangibleHandlerManagerBase>();
        }


        #region Public Methods

        /// <summary>
        /// Singleton: Return (or create and return) the Manager's instance
        /// </summary>
        public static TUIManager Instance
        {
            get
            {
                return GetInstance();
            }
        }

        public static TUIManager GetInstance()
        {
            if (sInstance == null)
            {
                sInstance = new TUIManager();
            }
            return sInstance;
        }

        public EvmetixServiceDeviceDriver RegisteredDeviceDriver
        {
            get
            {
                return mDriver;
            }
        }

        /// <summary>
        /// Add a new tangible, compatible with conoto configuration from "configPath" (RELATIVE path) with the event handler provided by "handlerManager."
        /// </summary>
        /// <param name="tangibleName">Name of new tangible</param>
        /// <param name="configPath">Local path to .conoto Config File</param>
        /// <param name="handlerManager">Tangible Manager to deal with its events.</param>
        /// <returns></returns>
        public bool AddTangible(string tangibleName, string configPath, TangibleHandlerManagerBase handlerManager)
        {
            try
            {
                // The config is loaded before the name is added, so a load that throws leaves the
                // tangible unregistered.
                mConotoManager.LoadConfigFile(configPath);
                // A duplicate name keeps its first handler, but the new config is still loaded.
                if (!mTUIList.ContainsKey(tangibleName))
                {
                    mTUIList.Add(tangibleName, handlerManager);
                    foreach (TUIPointDevice pen in mPenList.Values)
                    {
                        pen.TUIEvent += new EventHandler(handlerManager.OnTUIEvent);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to add tangible " + tangibleName + " (configuration file not found). " + e.Message
                    , "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // This returns true on every path. A load failure shows up only in the message box.
            return true;
        }

        /// <summary>
        /// Remove a tangible by name.
        /// </summary>
        /// <param name="tangibleName"></param>
        public void RemoveTangible(string tangibleName)
        {
            if (mTUIList.ContainsKey(tangibleName))
            {
                mTUIList.Remove(tangibleName);
            }
        }

        /// <summary>
        /// Register the provided EvmetixServiceDeviceDriver with the TUIManager for processing.
        /// </summary>
        /// <param name="driver"></param>
        public void RegisterEvmetixServiceDeviceDriver(EvmetixServiceDeviceDriver driver)
        {
            mDriver = driver;
            mDriver.OffScreenEvent += new EvmetixServiceDeviceDriver.OffScreenEventHandler(OnOffScreenEvent);
        }

        /// <summary>
        /// Unregister the previously registered EvmetixServiceDeviceDriver from the TUIManager.
        /// </summary>
        public void UnregisterEvmetixServiceDeviceDriver()
        {
           // Requires a registered driver. Removal with a new delegate still works because
           // delegates compare equal by target and method.
           mDriver.OffScreenEvent -= new EvmetixServiceDeviceDriver.OffScreenEventHandler(OnOffScreenEvent);
           mDriver = null;
        }

        #endregion



        #region Private Methods

        /// <summary>
        /// Process (off-screen) OffScreenEvent from the DeviceDriver
        /// </summary>
        private void OnOffScreenEvent(object sender, DeviceUID deviceUID, string pageAddress, string function, long functionID, double x, double y, float force, PointEventType type) 
        {
            // The function name and functionID are not passed on.
            Handle(type, x, y, pageAddress, force, deviceUID);   
        }

        /// <summary>
        /// Handle Events.
        /// </summary>
        public void Handle(PointEventType type, double x, double y, string pageAddress, float force, DeviceUID deviceID)
        {
            // While no tangible is registered, events are ignored and no pen device is created.
            if (mConotoConvert != null && mTUIList.Count > 0)
            {
                String name;
                long elementID;
                double xOut = 0;
                double yOut = 0;

                // Events that Convert cannot map to a paper control are ignored.
                if (mConotoConvert.Convert(pageAddress, x, y, out name, out elementID, out xOut, out yOut)) 
                {
                    // A pen's device is created on its first converted event, and it subscribes
                    // every handler manager registered at that moment. Handler managers added
                    // later are attached to existing pens by AddTangible.
                    if (!mPenList.ContainsKey(deviceID))
                    {
                        mPenList.Add(deviceID, new TUIPointDevice(deviceID));
                        foreach (TangibleHandlerManagerBase handlerManager in mTUIList.Values)
                        {
                            // Each pen's TUIEvent goes to all handler managers, not only to the
                            // one whose name was hit.
                            mPenList[deviceID].TUIEvent += new EventHandler(handlerManager.OnTUIEvent);
                        }
                    }
                    // Names with no registered tangible, or with a null TUIDesignRoot, are dropped
                    // without a hit test.
                    if ((mTUIList.ContainsKey(name)) && (mTUIList[name].TUIDesignRoot != null))
                    {
                        mPenList[deviceID].HitTest(type, TransformPoint(new Point(xOut, yOut),
                            mTUIList[name].HorizontalOutputValueRange, mTUIList[name].VerticalOutputValueRange), name, mTUIList[name].TUIDesignRoot);
                    }                       
                }
            }
        }

        private Point TransformPoint(Point point, double mHorizontalOutputValueRange, double mVerticalOutputValueRange)
        {
            // Scales from a fixed 210 by 297 input range to the control's output range. For
            // example, xOut 105 with a horizontal output range of 1000 gives 105 / 210 * 1000 =
            // 500.
            return new Point(point.X / mHorizontalInputValueRange * mHorizontalOutputValueRange,
                point.Y / mVerticalInputValueRange * mVerticalOutputValueRange);
        }

        /// <summary>
        /// These are static, so every tangible and pen shares the same input range.
        /// </summary>
        private static double mHorizontalInputValueRange = 210;
        private static double mVerticalInputValueRange = 297;

        #endregion

    }

}
