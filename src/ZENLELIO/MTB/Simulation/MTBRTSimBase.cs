/*
 * Provides the shared base for simulated devices. Each device holds its own ordered list of
 * sub-components, and all devices share one static registry that the constructor joins and Dispose
 * leaves. Derived devices fill the list and override the virtual StartSimulation, StopSimulation
 * and InitFromXML hooks, which do nothing here.
 */
using System;
using System.Collections;
using CZCANSRVLib;
using log4net;
using System.Collections.Generic;
using System.Xml;

namespace ZENLELIO.MTB.Simulation
{  
    public class MTBRTSimBase : IMTBSimDevice
    {        
        protected ArrayList m_Components;
        /// <summary>
        /// One list for the whole process: every instance of any derived type adds itself here, so
        /// AllSimDevices returns the same list from whichever device is asked.
        /// </summary>
        private static List<IMTBSimDevice> m_Devices;

        public MTBRTSimBase()
        {
            m_Components = new ArrayList();
            if (m_Devices == null)
                m_Devices = new List<IMTBSimDevice>();
            m_Devices.Add(this);
        }

        public ArrayList Components
        {
            get { return m_Components; }
        }

        public List<IMTBSimDevice> AllSimDevices
        {
            get { return m_Devices; }
        }

        public virtual void StartSimulation()
        {
           
        }

        public virtual void StopSimulation()
        {
        }
        
        /// <summary>
        /// Accepts any object, but Dispose later casts every element to IMTBSimComponent.
        /// </summary>
        public void AddComponent(Object simComponent)
        {
            m_Components.Add(simComponent);
        }

        public virtual void InitFromXML(XmlNode node)
        {
              //Implemented by derivate class   
        }

        public virtual void Dispose()
        {
            if (m_Components != null && m_Components.Count > 0)
            {
                // A component that does not implement IMTBSimComponent makes this cast throw
                // InvalidCastException, and the device then stays in the registry.
                foreach (IMTBSimComponent x in m_Components)
                    x.Dispose();
            }

            if (m_Devices != null)                       
                m_Devices.Remove(this);

            // Runs last, after the components are disposed and the device has left the registry.
            StopSimulation();
        }        
    }    
}
