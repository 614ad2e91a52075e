/*
 * Holds one component's material, serial and subscription details as bindable properties, and
 * raises PropertyChanged on every set. Two flags are derived from other properties. Setting
 * SubscriptionId recomputes HasSubscriptionId through an ID pattern check, and setting
 * SubscriptionActive recomputes HasActiveSubscription from the text "Active". The full constructor
 * assigns through the setters, so both derived flags and all notifications follow from its
 * arguments.
 */
using FlexCare.Helpers;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FlexCare.SqlHelper
{
    public class AssignedComponents : INotifyPropertyChanged
    {
        // Private fields
        private string _MaterialDescription;
        private string _MaterialNumber;
        private string _SerialNumber;
        private string _SubscriptionId;
        private bool _HasSubscriptionId = false;
        private string _SubscriptionActive;
        private bool _HasActiveSubscription = false;
        private bool _FoundItem = false;

        // Interface INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter notifies under its
        /// own name without a string literal.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        public string MaterialDescription
        {
            get => _MaterialDescription;
            set
            {
                _MaterialDescription = value;
                RaisePropertyChanged();
            }
        }

        public string MaterialNumber
        {
            get => _MaterialNumber;
            set
            {
                _MaterialNumber = value;
                RaisePropertyChanged();
            }
        }
        public string SerialNumber
        {
            get => _SerialNumber;
            set
            {
                _SerialNumber = value;
                RaisePropertyChanged();
            }
        }

        // Set by SubscriptionId.
        public bool HasSubscriptionId
        {
            get => _HasSubscriptionId;
            set
            {
                _HasSubscriptionId = value;
                RaisePropertyChanged();
            }
        }

        public string SubscriptionId
        {
            get => _SubscriptionId;
            set
            {
                _SubscriptionId = value;
                // Sets if has subscriptionId (HasSubscriptionId)
                 HasSubscriptionId = SubscriptionIdCheck.CheckIdPattern(value);
                // One assignment raises two notifications: HasSubscriptionId from its own setter
                // first, then SubscriptionId here.
                RaisePropertyChanged();
            }
        }
        
        // Set by SubscriptionActive.
        public bool HasActiveSubscription
        {
            get => _HasActiveSubscription;
            // The private setter means this flag changes only when SubscriptionActive is assigned.
            private set
            {
                _HasActiveSubscription = value;
                RaisePropertyChanged();
            }
        }
        public string SubscriptionActive
        {
            get => _SubscriptionActive;
            set
            {
                // The comparison is exact and case-sensitive. "Active" gives true, while "active",
                // "Inactive" or null all give false.
                _SubscriptionActive = value;
                // Set the HasActiveSubscription property
                HasActiveSubscription = value == "Active" ? true : false;
                RaisePropertyChanged();
            }
        }

        public bool FoundItem
        {
            get => _FoundItem;
            set
            {
                _FoundItem = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Leaves the strings null and the flags false, and raises no notifications.
        /// </summary>
        public AssignedComponents() { }

        public AssignedComponents(string MaterialDescription
            , string MaterialNumber
            , string SerialNumber
            , string SubscriptionId
            , string SubscriptionActive
            , bool FoundItem = false)
        {
            this.MaterialDescription = MaterialDescription;
            this.MaterialNumber = MaterialNumber;
            this.SerialNumber = SerialNumber;
            // These two assignments also set HasSubscriptionId and HasActiveSubscription through
            // their setters.
            this.SubscriptionId = SubscriptionId;
            this.SubscriptionActive = SubscriptionActive;
            this.FoundItem = FoundItem;
        }
    }
}
