/*
 * Keeps a title, the owning Form1 and a cancellation token source that the constructor creates,
 * each exposed through read-write properties. A second class holds a device field next to private
 * update methods that each return false.
 */
using System;

namespace UCCresStore
{
    class CresStoreManager
    {
        private System.Threading.CancellationTokenSource _KeepRunning;
        Form1 _parent;
        string _Title = "NotTitle";

        /// <summary>
        /// Assigns the title, then builds a fresh token source through the KeepRunning property,
        /// then stores the parent.
        /// </summary>
        public CresStoreManager(string t, Form1 parent)

        {
            try
            {
                this._Title = t;
                KeepRunning = new System.Threading.CancellationTokenSource();
                this._parent = parent;

                
            }
            catch (Exception)
            {


            }

        }
        /// <summary>
        /// The setter lets a caller swap in another source after the constructor's one.
        /// </summary>
        public System.Threading.CancellationTokenSource KeepRunning
        {
            get { return _KeepRunning; }
            set { _KeepRunning = value; }
        }

        /// <summary>
        /// A null t from the constructor replaces the NotTitle default with null.
        /// </summary>
        public string Title { get => _Title; set => _Title = value; }
        public Form1 Parent { get => _parent; set => _parent = value; }
    }

    internal class CresStoreObjectManager
    {
        Crestron.Device.Models.Device _HDevice;

        bool UpdateChildDevices()
        {
            return false;
        }

        bool UpdateMtrStatus()
        {
            return false;
        }

        bool UpdateUCEngine()
        {
            return false;
        }

        bool UpdateUcPresentationBox()
        {
            return false;
        }

        bool UpdateMtrCurrentState()
        {
            return false;
        }

    }

}
