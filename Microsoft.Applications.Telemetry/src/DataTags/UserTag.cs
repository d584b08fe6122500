namespace Microsoft.Applications.Telemetry.DataTags
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Represents user information to be attached to telemetry data
    /// </summary>
    public class UserTag : IDataTag
    {
        /// <summary>
        /// Represents type of user that can be associated with telemetry data
        /// </summary>
        public enum UserType
        {
            Initiating,
            Target
        }

        private readonly UserType _userType;

        private readonly User _user;

        /// <summary>
        /// Constructs a user tag
        /// </summary>
        /// <param name="userType">type of user</param>
        /// <param name="userName">user identified. Can't be null</param>
        /// <param name="uiVersion">UI version</param>
        /// <param name="pstn">PSTN arguments</param>
        /// <param name="endpoint">endpoint arguments</param>
        /// <param name="email">email of the user</param>
        /// <param name="userExtension">user extension dictionary</param>
        public UserTag(UserType userType, string userName, string uiVersion = null, Pstn pstn = null, Endpoint endpoint = null, string email = null, Dictionary<string, string> userExtension = null)
        {
            _userType = userType;
            
            // An empty name is rejected as well as null.
            Preconditions.IsNotNullOrEmpty(userName, "userName mustn't be empty!");
            
            _user = new User(userName)
                        {
                            UiVersion = uiVersion,
                            Pstn = pstn,
                            EndpointComposite = endpoint,
                            Email = email
                        };

            if (userExtension != null)
            {
                // A copy, so the caller changing its dictionary later does not alter this tag.
                _user.UserExtension = new Dictionary<string, string>(userExtension);
            }
        }

        public void ApplyTo(Record record)
        {
            switch (_userType)
            {
                case UserType.Initiating:
                    // Only one initiating user per record. A second apply fails instead of
                    // overwriting.
                    Preconditions.IsNull(record.InitiatingUserComposite, "Overwriting InitiatingUserComposite");
                    record.InitiatingUserComposite = _user;
                    break;
                case UserType.Target:
                    // There is no duplicate check, so applying the same tag twice adds the user
                    // twice.
                    record.TargetUsersComposite.Add(_user);
                    break;
                // Reachable only with a UserType value cast from an undefined number.
                default: throw new ArgumentException("Unhandled value: " + _userType);
            }
        }

        public override string ToString()
        {
            // Prints the type and masks the user, e.g. "TargetUser(PII not printed)".
            return string.Format("{0}User({1})", _userType, Tag.PiiText);
        }
    }
}
