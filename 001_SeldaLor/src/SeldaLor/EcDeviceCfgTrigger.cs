/*
 * Holds per-device lists of variable triggers and notification triggers and announces each change
 * to the owning EcDevice. Every add, remove or edit call first changes the list, then queues
 * EOnTriggerTabChanged and calls UpdateDependencies(false), always returning true.
 * OperatorToString maps the trigger operator enum to resource text, either as a symbol or as a
 * word. The nested types are plain data holders. The static notificationNames table supplies the
 * display names listed by Notifications.
 */
namespace SeldaLor
{
    using EcResources;
    using EcWrapperDotNet;
    using System.Collections.Generic;
    using System.Linq;
    using Logger = EcResources.Logger;

    public class EcDeviceCfgTrigger
    {
        private readonly EcDevice _device;
        /// <summary>
        /// Both lists start empty in the constructor. Their setters replace a list without raising
        /// any notification.
        /// </summary>
        private List<VariableTrigger> _variableTriggers;
        private List<NotificationTrigger> _notificationTriggers;

        /// <summary>
        /// Create runs the same null check before calling this, so through Create the device is
        /// always set when the lists are built.
        /// </summary>
        private EcDeviceCfgTrigger(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, Resources.ERROR_ARGUMENT_INVALID_DEVICE + Resources.ERROR_ARGUMENT_NULL))
            {
                return;
            }
            this._device = device;
            this.VariableTriggers = new List<VariableTrigger>();
            this.NotificationTriggers = new List<NotificationTrigger>();
        }

        /// <summary>
        /// Returns null when AssertArgument reports a problem with the device argument. Callers
        /// must handle that result.
        /// </summary>
        public static EcDeviceCfgTrigger Create(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, Resources.ERROR_ARGUMENT_UNABLE_TO_CREATE + Resources.ERROR_ARGUMENT_NULL))
            {
                return null;
            }
            return new EcDeviceCfgTrigger(device);
        }

        /// <summary>
        /// List.Add keeps insertion order and accepts duplicates, so adding the same trigger twice
        /// stores it twice and notifies twice.
        /// </summary>
        public bool AddTrigger(VariableTrigger trigger)
        {
            this.VariableTriggers.Add(trigger);
            this._device.Notifier.Add(NotificationCode.EOnTriggerTabChanged);
            this._device.UpdateDependencies(false);
            return true;
        }

        public bool AddTrigger(NotificationTrigger trigger)
        {
            this.NotificationTriggers.Add(trigger);
            this._device.Notifier.Add(NotificationCode.EOnTriggerTabChanged);
            this._device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Changes no data itself and takes no trigger. Changes made directly on trigger objects
        /// taken from the lists are announced to the device only when this is called.
        /// </summary>
        public bool EditTrigger()
        {
            this._device.Notifier.Add(NotificationCode.EOnTriggerTabChanged);
            this._device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry. VariableTrigger does not override
        /// Equals, so matching is by reference. If the trigger isn't in the list nothing is
        /// removed, but the notification and dependency update still run and true is returned.
        /// </summary>
        public bool RemoveTrigger(VariableTrigger trigger)
        {
            this.VariableTriggers.Remove(trigger);
            this._device.Notifier.Add(NotificationCode.EOnTriggerTabChanged);
            this._device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Behaves like the VariableTrigger overload: the first match by reference is removed, and
        /// the notification is sent even when nothing matched.
        /// </summary>
        public bool RemoveTrigger(NotificationTrigger trigger)
        {
            this.NotificationTriggers.Remove(trigger);
            this._device.Notifier.Add(NotificationCode.EOnTriggerTabChanged);
            this._device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// The symbol flag picks between the short symbol resource and the word resource. For
        /// example, EGreaterOrEqual with symbol true gives
        /// PROPERTY_TRIGGER_OPERATOR_GREATEREQUAL_SYMBOL. EUnknown, or any value outside the seven
        /// listed, falls through to UNKNOWN_PROPERTY_ARGUMENT.
        /// </summary>
        public static string OperatorToString(ETriggerOperator op, bool symbol)
        {
            if (op == ETriggerOperator.EEqual)
            {
                return (symbol ? Resources.PROPERTY_TRIGGER_OPERATOR_EQUAL_SYMBOL : Resources.PROPERTY_TRIGGER_OPERATOR_EQUAL);
            }
            if (op == ETriggerOperator.EGreater)
            {
                return (symbol ? Resources.PROPERTY_TRIGGER_OPERATOR_GREATER_SYMBOL : Resources.PROPERTY_TRIGGER_OPERATOR_GREATER);
            }
            if (op == ETriggerOperator.EGreaterOrEqual)
            {
                return (symbol ? Resources.PROPERTY_TRIGGER_OPERATOR_GREATEREQUAL_SYMBOL : Resources.PROPERTY_TRIGGER_OPERATOR_GREATEREQUAL);
            }
            if (op == ETriggerOperator.ESmaller)
            {
                return (symbol ? Resources.PROPERTY_TRIGGER_OPERATOR_SMALLER_SYMBOL : Resources.PROPERTY_TRIGGER_OPERATOR_SMALLER);
            }
            if (op == ETriggerOperator.ESmallerOrEqual)
            {
                return (symbol ? Resources.PROPERTY_TRIGGER_OPERATOR_SMALLEREQUAL_SYMBOL : Resources.PROPERTY_TRIGGER_OPERATOR_SMALLEREQUAL);
            }
            if (op == ETriggerOperator.ENotEqual)
            {
                return (symbol ? Resources.PROPERTY_TRIGGER_OPERATOR_NOTEQUAL_SYMBOL : Resources.PROPERTY_TRIGGER_OPERATOR_NOTEQUAL);
            }
            if (op == ETriggerOperator.EBinaryAnd)
            {
                return (symbol ? Resources.PROPERTY_TRIGGER_OPERATOR_AND_SYMBOL : Resources.PROPERTY_TRIGGER_OPERATOR_AND);
            }
            return Resources.UNKNOWN_PROPERTY_ARGUMENT;
        }

        /// <summary>
        /// Returns the live list, so callers can change it directly without going through
        /// AddTrigger or RemoveTrigger. Such changes raise no notification.
        /// </summary>
        public List<VariableTrigger> VariableTriggers
        {
            get
            {
                return this._variableTriggers;
            }
            set
            {
                this._variableTriggers = value;
            }
        }

        public List<NotificationTrigger> NotificationTriggers
        {
            get
            {
                return this._notificationTriggers;
            }
            set
            {
                this._notificationTriggers = value;
            }
        }

        public EcDevice Device
        {
            get
            {
                return this._device;
            }
        }

        /// <summary>
        /// Data holder for one variable trigger. Nothing in this class checks or evaluates its
        /// fields. A new instance has Id 0, null strings, false flags and Operator EUnknown.
        /// </summary>
        public class VariableTrigger
        {
            private uint _id;
            private string _leftVariable;
            private string _rightVariable;
            private string _rightOperand;
            private bool _compareWithValue;
            private ETriggerOperator _operator;
            private bool _enable;
            private bool _doNotStop;

            public uint Id
            {
                get
                {
                    return this._id;
                }
                set
                {
                    this._id = value;
                }
            }

            public string LeftVariable
            {
                get
                {
                    return this._leftVariable;
                }
                set
                {
                    this._leftVariable = value;
                }
            }

            public string RightVariable
            {
                get
                {
                    return this._rightVariable;
                }
                set
                {
                    this._rightVariable = value;
                }
            }

            public string RightOperand
            {
                get
                {
                    return this._rightOperand;
                }
                set
                {
                    this._rightOperand = value;
                }
            }

            public bool CompareWithValue
            {
                get
                {
                    return this._compareWithValue;
                }
                set
                {
                    this._compareWithValue = value;
                }
            }

            public ETriggerOperator Operator
            {
                get
                {
                    return this._operator;
                }
                set
                {
                    this._operator = value;
                }
            }

            public bool Enable
            {
                get
                {
                    return this._enable;
                }
                set
                {
                    this._enable = value;
                }
            }

            public bool DoNotStop
            {
                get
                {
                    return this._doNotStop;
                }
                set
                {
                    this._doNotStop = value;
                }
            }
        }

        /// <summary>
        /// Data holder for one notification trigger. Notification is a free string; nothing here
        /// checks it against notificationNames.
        /// </summary>
        public class NotificationTrigger
        {
            private int _id;
            private NotificationSlave _slave;
            private string _notification;
            private bool _enable;
            private bool _doNotStop;
            /// <summary>
            /// A single static table shared by all instances, built once with eight entries. A
            /// repeated key in this initializer would make the type fail to initialize.
            /// </summary>
            internal static Dictionary<DN_NotifyCode, string> notificationNames = new Dictionary<DN_NotifyCode, string> { 
                { DN_NotifyCode.DN_ERR, Resources.SYSTRAY_NOTIFY_ANY },
                { DN_NotifyCode.DN_MBX_STATE_CHANGED, Resources.SYSTRAY_NOTIFY_SLAVE_DIAGMESG },
                { DN_NotifyCode.DN_TGT_RECORDER_TRIG_STATE_CHANGED, Resources.SYSTRAY_NOTIFY_RECORDER },
                { DN_NotifyCode.DN_DRV_SLAVE_STATE_CHANGED, Resources.SYSTRAY_NOTIFY_SDC_STATE },
                { DN_NotifyCode.DN_BPS_SLAVE_STATE_CHANGED, Resources.SYSTRAY_NOTIFY_SDC_DIAGBIT },
                { DN_NotifyCode.DN_TGT_SLAVE_SCAN_STATE_CHANGED, Resources.SYSTRAY_NOTIFY_SDC_SCANBIT },
                { DN_NotifyCode.DN_DRV_NOTIFIER_STATE_CHANGED, Resources.SYSTRAY_NOTIFY_NOTIFIER },
                { DN_NotifyCode.DN_TGT_SCAN_STATE_CHANGED, Resources.SYSTRAY_NOTIFY_SCANNER }
            };

            public int Id
            {
                get
                {
                    return this._id;
                }
                set
                {
                    this._id = value;
                }
            }

            public NotificationSlave Slave
            {
                get
                {
                    return this._slave;
                }
                set
                {
                    this._slave = value;
                }
            }

            public string Notification
            {
                get
                {
                    return this._notification;
                }
                set
                {
                    this._notification = value;
                }
            }

            public bool Enable
            {
                get
                {
                    return this._enable;
                }
                set
                {
                    this._enable = value;
                }
            }

            public bool DoNotStop
            {
                get
                {
                    return this._doNotStop;
                }
                set
                {
                    this._doNotStop = value;
                }
            }

            /// <summary>
            /// Builds a new array of the table's display names on every call. Dictionary does not
            /// promise an enumeration order by contract, so code should not depend on array
            /// positions matching the initializer order.
            /// </summary>
            public static string[] Notifications
            {
                get
                {
                    return notificationNames.Select(kvp => kvp.Value).ToArray();
                }
            }
        }

        /// <summary>
        /// EUnknown is 0, the value a new VariableTrigger's Operator starts with. OperatorToString
        /// returns the unknown text for it.
        /// </summary>
        public enum ETriggerOperator
        {
            EUnknown,
            EEqual,
            EGreater,
            EGreaterOrEqual,
            ESmaller,
            ESmallerOrEqual,
            ENotEqual,
            EBinaryAnd
        }

        /// <summary>
        /// Holds a Name and a PhysAddr for a NotificationTrigger's Slave. A new instance has a null
        /// name and address 0.
        /// </summary>
        public class NotificationSlave
        {
            private string _name;
            private uint _physAddr;

            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            public uint PhysAddr
            {
                get
                {
                    return this._physAddr;
                }
                set
                {
                    this._physAddr = value;
                }
            }
        }
    }
}
