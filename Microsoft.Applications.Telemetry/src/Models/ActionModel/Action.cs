using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.External;
using System;

namespace Microsoft.Applications.Telemetry.Models.ActionModel
{
    /// <summary>
    /// Define Action events
    /// </summary>
    public class Action : IDisposable
    {
        /// <summary>
        /// Whether action is registered and found.
        /// </summary>
        private bool _isRegistered;
        private string _name;
        internal ActionEventType _type;
        internal string _class;
        private ILogger _logger;

        /// <summary>
        /// Whether the action is to be used for passively logging the parsed action id
        /// that's extracted from the incoming request header. This action cannot be used
        /// to start, end or check Action state and the child action will be marked as
        /// passive if the parent action is passive
        /// </summary>
        internal bool _isPassOnGuid;

        /// <summary>
        /// Create Action tree with async enabled. If action guid is set to null,
        /// create a new action guid as a start event,otherwise use the
        /// exist guid as its parent action for parent child relationship activity.
        /// </summary>
        /// <param name="actionName">action name for the call.</param>
        /// <param name="actionClass">action class name</param>
        /// <param name="actionId"> action id</param>
        /// <param name="logger">the ILogger to attach action log. null or optional parameter will default to InternalLogManager.GetLogger()</param>
        /// <returns>Action object</returns>
        private Action(string actionName, string actionClass = null, Guid actionId = default(Guid), ILogger logger = null)
        {
            // A null or empty name fails the precondition before any shared state is touched.
            Preconditions.IsTrue(!string.IsNullOrEmpty(actionName), "actionName  is a required field");
            this._logger = logger ?? InternalLogManager.GetLogger();

            // ActionId is one shared slot in InternalLogManager, so only one registered action is
            // tracked at a time; a Begin while one is active makes a nested, unregistered action.
            if (ActionId == Guid.Empty)
            {
                // Without a supplied id a new tree starts with a fresh guid; a supplied id is
                // adopted and the action is marked passive.
                if (actionId == Guid.Empty)
                {
                    ActionId = Guid.NewGuid();
                    _type = ActionEventType.Start;
                }
                else
                {
                    ActionId = actionId;
                    _type = ActionEventType.PassiveStart;
                    _isPassOnGuid = true;
                }

                _isRegistered = true;
                this._name = actionName;
                _class = actionClass;
            }
            else
            {
                // A nested action never sets or clears the shared ActionId, and its End logs
                // nothing.
                _type = ActionEventType.NestedStart;
                _isRegistered = false;
                this._name = actionName;
                _class = actionClass;
            }
        }

        /// <summary>
        /// Current Action id
        /// </summary>
        public static Guid ActionId
        {
            get
            {
                return InternalLogManager.ActionId;
            }
            private set
            {
                InternalLogManager.ActionId = value;
            }
        }

        /// <summary>
        /// Whether the action is registered and present in the action tree.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                return this._isRegistered;
            }
        }

        /// <summary>
        /// Current Action name
        /// </summary>
        public string ActionName
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>
        /// Trigger Action end event and destroy Action.
        /// For activity != null, the representing guid will be removed from current tracking list.
        /// </summary>
        /// <returns>no returns.</returns>
        private void End(EventProperties properties = null)
        {
            if (this._isRegistered)
            {
                if (_isPassOnGuid)
                {
                    _type = ActionEventType.PassiveEnd;
                }
                else
                {
                    _type = ActionEventType.End;
                }

                // _type holds the end kind only for this log call and is reset right after.
                this._logger.LogAction(this, properties);

                _type = ActionEventType.Undefined;
                // Clearing the shared id lets the next Begin create a registered root again.
                ActionId = Guid.Empty;
                _isPassOnGuid = false;
                // Makes End idempotent: later calls from Dispose, the static End or the finalizer
                // log nothing more.
                this._isRegistered = false;
            }
        }

        /// <summary>
        /// Dispose action
        /// </summary>
        public void Dispose()
        {
            this.End();
        }

        /// <summary>
        /// Destructor action
        /// </summary>
        ~Action()
        {
            // Runs on the finalizer thread; ActionId here is the shared current id, not
            // necessarily this action's own. An action whose name was refused has no logger and
            // began nothing.
            if (this._logger == null)
            {
                return;
            }

            EventProperties eventProperties = new EventProperties("action_destructor_called");
            eventProperties.SetProperty("action_name", this._name);
            eventProperties.SetProperty("action_id", ActionId.ToString());
            this._logger.LogEvent(eventProperties);

            this.End();
        }

        /// <summary>
        /// Factory method to create a Action instance.
        /// </summary>
        /// <param name="actionName">action name for the call.</param>
        /// <param name="actionClass">action class name.</param>
        /// <param name="actionId">Action id</param>
        /// <param name="logger">the ILogger to attach action log. null or optional parameter will default to InternalLogManager.GetLogger()</param>
        /// <param name="properties">the event properties that should be attached to this action</param>
        public static Action Begin(string actionName, string actionClass = null, Guid actionId = default(Guid), ILogger logger = null, EventProperties properties = null)
        {
            Action action = new Action(actionName, actionClass, actionId, logger);
            // Logs the start event with the kind chosen in the constructor, then resets it so the
            // start kind is logged once.
            action._logger.LogAction(action, properties);
            action._type = ActionEventType.Undefined;
            return action;
        }

        /// <summary>
        /// Trigger action end event
        /// </summary>
        /// <param name="action">Action object to be ended</param>
        public static void End(Action action, EventProperties properties = null)
        {
            // A null action is ignored.
            if (action != null)
            {
                action.End(properties);
            }
        }


    }
}
