using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.SearchService
{
	#region NameSpaces

	#endregion NameSpaces

	/// <summary>
	/// AccountId, AccountName, IsCrestron, IsActive and IsDeleted are public fields, not
	/// properties. Newtonsoft.Json serializes both, but code that reflects only over properties
	/// will miss them.
	/// </summary>
	public class IndexedAccountInfo
	{
		/// <summary>
		/// Gets or Sets the Accoutn Id
		/// </summary>
		public string AccountId;

		/// <summary>
		/// Gets or Sets Account Name
		/// </summary>
		public string AccountName;
		/// <summary>
		/// Gets or Sets AccountNumber
		/// </summary>
		public string AccountNumber { get; set; }

		/// <summary>
		/// Gets or Sets Account Email
		/// </summary>
		public string AccountEmail { get; set; }

		/// <summary>
		/// Gets or Sets Order Number
		/// </summary>
		public List<string> OrderNumbers { get; set; }

		/// <summary>
		/// Gets or Sets Dealer Name
		/// </summary>
		public List<string> DealerNames { get; set; }

		/// <summary>
		/// Gets or Sets Allotted Devices
		/// </summary>
		public int? AllottedDevices { get; set; }

		/// <summary>
		/// Gets or Sets Total Devices
		/// </summary>
		public int? TotalDevices { get; set; }

		/// <summary>
		/// Gets or Sets Device Count String
		/// </summary>
		public string DeviceCountString { get; set; }

		/// <summary>
		/// Gets or Sets Expiration Date
		/// </summary>
		public string ExpirationDate { get; set; }

		/// <summary>
		/// Gets or Sets Tier
		/// </summary>
		public string Tier { get; set; }

		/// <summary>
		/// Gets or Sets Account Type
		/// </summary>
		public string AccountType { get; set; }

		/// <summary>
		/// Flag to Check Crestron Account
		/// </summary>
		public bool IsCrestron;

		/// <summary>
		/// Flag to Check Is Account Active
		/// </summary>
		public bool IsActive;

		/// <summary>
		/// Gets or Sets Is deleted flag
		/// </summary>
		public bool IsDeleted;
		/// <summary>
		/// Gets the Indexed Account C#tor
		/// </summary>
		public IndexedAccountInfo()
		{

		}
	}

	/// <summary>
	/// TotalAccounts is the count passed in, not Accounts.Count. With paging it can be larger, for
	/// example 120 in total with a page of 20.
	/// </summary>
	public class IndexedAccountsData
	{
		public List<IndexedAccountInfo> Accounts
		{
			get;
			// The private setter means both values are fixed by the constructor.
			private set;
		}

		public int TotalAccounts
		{
			get;
			private set;
		}

		public IndexedAccountsData(int nAccounts, IEnumerable<IndexedAccountInfo> accounts)
		{
			this.TotalAccounts = nAccounts;
			// ToList copies the sequence, so later changes to the caller's collection do not show
			// here. A null sequence throws ArgumentNullException.
			this.Accounts = accounts.ToList();
		}
	}

	/// <summary>
	/// All members are public fields. LastConnected is nullable; the rest are strings.
	/// </summary>
	public class IndexedDeviceInfo
	{
		public string DeviceId;

		public string AccountId;

		public string AccountName;

		public string DeviceMacAddress;

		public string DeviceSerialNumber;

		public string DeviceName;

		public string DeviceType;

		public string DeviceVersion;

		public string Manufacturer;

		public DateTime? LastConnected;

		public string Name;

		public IndexedDeviceInfo()
		{

		}
	}

	/// <summary>
	/// As with accounts, TotalDevices is the supplied total and can exceed Devices.Count.
	/// </summary>
	public class IndexedDevicesData
	{
		public List<IndexedDeviceInfo> Devices
		{
			get;
			private set;
		}

		public int TotalDevices
		{
			get;
			private set;
		}

		public IndexedDevicesData(int nDevices, IEnumerable<IndexedDeviceInfo> devices)
		{
			this.TotalDevices = nDevices;
			this.Devices = devices.ToList();
		}
	}

	/// <summary>
	/// Devices stay raw JObjects, so whatever fields the index returns pass through without a fixed
	/// model.
	/// </summary>
	public class PublicApiIndexedDeviceInfoData
	{
		public List<Newtonsoft.Json.Linq.JObject> Devices
		{
			get;
			private set;
		}

		public int TotalDevices
		{
			get;
			private set;
		}

		public PublicApiIndexedDeviceInfoData(int nDevices, IEnumerable<Newtonsoft.Json.Linq.JObject> devices)
		{
			this.TotalDevices = nDevices;
			this.Devices = devices.ToList();
		}
	}

	/// <summary>
	/// Defines the indexed resource class
	/// </summary>
	public class IndexedActivityLogInfo
	{
		/// <summary>
		/// Gets or sets ID
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets account ID
		/// </summary>
		public string AccountId { get; set; }

		/// <summary>
		/// Gets or sets device model type
		/// </summary>
		public string DeviceModelType { get; set; }

		/// <summary>
		/// Gets or sets object ID
		/// </summary>
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets or sets object Name
		/// </summary>
		public string ObjectName { get; set; }
		/// <summary>
		/// Gets or sets property
		/// </summary>
		public string Property { get; set; }
		/// <summary>
		/// Gets or sets Log Type
		/// </summary>
		public string LogType { get; set; }
		/// <summary>
		/// Gets or sets Target Object
		/// </summary>
		public string TargetObject { get; set; }
		/// <summary>
		/// Gets or sets User Id
		/// </summary>
		public string UserId { get; set; }
		/// <summary>
		/// Gets or sets User Name
		/// </summary>
		public string UserName { get; set; }
		/// <summary>
		/// Gets or sets Original Value
		/// </summary>
		public object OriginalValue { get; set; }
		/// <summary>
		/// Gets or sets Updated Value
		/// </summary>
		public object UpdatedValue { get; set; }
		/// <summary>
		/// Gets or sets Actual Value
		/// </summary>
		public object ActualValue { get; set; }
		/// <summary>
		/// Gets or sets Displayed Value
		/// </summary>
		public string DisplayedValue { get; set; }
		/// <summary>
		/// Gets or sets Created
		/// </summary>
		public string Created { get; set; }
		/// <summary>
		/// Gets or sets Timestamp
		/// </summary>
		public DateTime? TimeStamp { get; set; }
	}

	/// <summary>
	/// Defines the indexed resources class
	/// </summary>
	public class IndexedActivityLogData
	{
		/// <summary>
		/// All activity logs
		/// </summary>
		public List<IndexedActivityLogInfo> ActivityLogs { get; set; }
		/// <summary>
		/// Total no of activity logs
		/// </summary>
		public int TotalActivityLogs { get; set; }
		/// <summary>
		/// Gets the Indexed Activity Log Data C#tor
		/// </summary>
		/// <param name="nCount">The total count.</param>
		/// <param name="activityLogs">The activity logs.</param>
		public IndexedActivityLogData(int nCount, List<IndexedActivityLogInfo> activityLogs)
		{
			// Unlike the other indexed result types, both members here have public setters.
			TotalActivityLogs = nCount;
			// ToList copies the passed list, and a null list throws ArgumentNullException.
			ActivityLogs = activityLogs.ToList();
		}
	}

	/// <summary>
	/// Indexed Account Log info
	/// </summary>
	public class IndexedAccountLogInfo
	{
		/// <summary>
		/// Gets or sets Id
		/// </summary>
		public string Id { get; set; }
		/// <summary>
		/// Gets or sets Account Id
		/// </summary>
		public string AccountId { get; set; }
		/// <summary>
		/// Gets or sets User Id
		/// </summary>
		public string UserId { get; set; }
		/// <summary>
		/// Gets or sets User Name
		/// </summary>
		public string UserName { get; set; }
		/// <summary>
		/// Gets or Sets timestamp
		/// </summary>
		public DateTimeOffset? TimeStamp;

		/// <summary>
		/// Gets or Sets the Acc# Name
		/// </summary>
		public string AccountName { get; set; }

		/// <summary>
		/// Gets or Sets AccountNumber
		/// </summary>
		public string AccountNumber { get; set; }

		/// <summary>
		/// Gets or Sets Devices
		/// </summary>
		public string Devices { get; set; }
		/// <summary>
		/// Gets or Sets Tier
		/// </summary>
		public string Tier { get; set; }
		/// <summary>
		/// Gets or Sets Order Number
		/// </summary>
		public string OrderNumber { get; set; }
		/// <summary>
		/// Gets or Sets Dealer Name
		/// </summary>
		public string DealerNames { get; set; }
		/// <summary>
		/// Gets or Sets Expiration Date
		/// </summary>
		public string ExpirationDate { get; set; }
		/// <summary>
		/// Gets or Sets the note
		/// </summary>
		public string Note { get; set; }
	}

	/// <summary>
	/// Defines the indexed account logs class
	/// </summary>
	public class IndexedAccountLogsData
	{
		/// <summary>
		/// Gets the Account logs
		/// </summary>
		public List<IndexedAccountLogInfo> AccountLogs
		{
			get;
			private set;
		}
		/// <summary>
		/// Gets the Total Account Logs
		/// </summary>
		public int TotalAccountLogs
		{
			get;
			// The private setter means the total is set only by the constructor.
			private set;
		}
		/// <summary>
		/// Gets the Indexed Account Logs Data C#tor
		/// </summary>
		/// <param name="nAccountlogs">The total count of Logs.</param>
		/// <param name="accountLogs">The account Logs.</param>
		public IndexedAccountLogsData(int nAccountlogs, List<IndexedAccountLogInfo> accountLogs)
		{
			TotalAccountLogs = nAccountlogs;
			AccountLogs = accountLogs.ToList();
		}
	}

    /// <summary>
    /// The DateTime members are not nullable, so an unset time reads as DateTime.MinValue.
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        /// Gets or sets the Cid
        /// </summary>
        public string Cid { get; set; }

        /// <summary>
        /// Gets or sets the LastCommunicated
        /// </summary>
        public DateTime LastCommunicated { get; set; }

        /// <summary>
        /// Gets or sets the LastDeviceReceivedTime
        /// </summary>
        public DateTime LastDeviceReceivedTime { get; set; }

        /// <summary>
        /// Gets or sets the LastDeviceSendTime
        /// </summary>
        public DateTime LastDeviceSendTime { get; set; }

        /// <summary>
        /// Gets or sets the ReceivingData
        /// </summary>
        public bool ReceivingData { get; set; }

        /// <summary>
        /// Gets or sets the SendingData
        /// </summary>
        public bool SendingData { get; set; }

    }

    /// <summary>
    /// TotalRecordCount is held apart from the list and is not taken from its length.
    /// </summary>
    public class RedisCacheOutput
    {
        /// <summary>
        /// Total Count fo Redis
        /// </summary>
        public long TotalRecordCount { get; set; }

        /// <summary>
        /// Redis Device List
        /// </summary>
        public List<string> RedisCacheDeviceList { get; set; }
    }

    /// <summary>
    /// TotalSearchCount is a nullable long, unlike the int totals of the indexed result types, so
    /// it can be left unset.
    /// </summary>
    public class DeviceStatusView
    {
        /// <summary>
        /// Gets or sets the Devices
        /// </summary>
        public List<DeviceStatusModel> Devices { get; set; }

        /// <summary>
        /// Total search Count
        /// </summary>
        public long? TotalSearchCount { get; set; }
    }

    /// <summary>
    /// TotalRecords is nullable and separate from UserRoles.Count, the same shape as
    /// DeviceStatusView.
    /// </summary>
    public class AllUserAccessResponse
    {
        /// <summary>
        /// Gets or sets the UserRoleDeviceModel
        /// </summary>
        public List<AccessAlertUserRoleModel> UserRoles { get; set; }

        /// <summary>
        /// Total search Count
        /// </summary>
        public long? TotalRecords { get; set; }
    }
}
