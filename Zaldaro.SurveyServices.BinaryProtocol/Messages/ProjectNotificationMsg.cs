/*
 * Defines notifications about project changes, all built on an abstract base that holds a
 * ProjectInfo. The created and deleted notifications send only that project record. The user added
 * and user removed notifications add a MemberInfo and, depending on _MsgVersion, may leave the
 * project record out. The base Decode and Encode handle only the ProjectInfo and do not call the
 * ZaldaroNotification versions.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public abstract class ProjectNotificationMsg:ZaldaroNotification
    {
        protected ProjectInfo _ProjectInformation;

        public ProjectInfo ProjectInformation
        {
            get { return _ProjectInformation; }
        }

        protected ProjectNotificationMsg()
        {
        }

        internal ProjectNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        protected override void Decode(Stream ByteStream)
        {
            // Creates a new ProjectInfo before filling it, so decoding does not reuse a record
            // handed in through a constructor.
            _ProjectInformation = new ProjectInfo();
            _ProjectInformation.Decode(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {            
            // A project record must be set; the created and deleted notifications receive it
            // through their public constructors.
            _ProjectInformation.Encode(ByteStream);
        }

   }

    /// <summary>
    /// Carries only the inherited project record: the public constructor stores it, and the
    /// inherited Encode writes it.
    /// </summary>
    public class ProjectCreatedNotificationMsg:ProjectNotificationMsg
    {
        protected ProjectCreatedNotificationMsg()
            : base()
        {
        }

        internal ProjectCreatedNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public ProjectCreatedNotificationMsg(ProjectInfo ProjectInformation)
            : base()
        {
            _ProjectInformation = ProjectInformation;
        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.ProjectCreatedNotificationMsg; }
        }

    }

    /// <summary>
    /// Has the same body as the created notification; only MessageType differs.
    /// </summary>
    public class ProjectDeletedNotificationMsg : ProjectNotificationMsg
    {
        protected ProjectDeletedNotificationMsg()
            : base()
        {
        }

        internal ProjectDeletedNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public ProjectDeletedNotificationMsg(ProjectInfo ProjectInformation)
            : base()
        {
            _ProjectInformation = ProjectInformation;
        }


        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.ProjectDeletedNotificationMsg; }
        }


    }

    public class UserAddedToProjectNotificationMsg:ProjectNotificationMsg
    {

        protected MemberInfo _ProjectMember;

        public MemberInfo ProjectMember
        {
            get { return _ProjectMember; }
        }

        protected UserAddedToProjectNotificationMsg():base()
        {
        }

        internal UserAddedToProjectNotificationMsg(Stream ByteStream):base(ByteStream)
        {
        }

        /// <summary>
        /// Sets only the member. _MsgVersion and the project record stay as the base leaves them.
        /// </summary>
        public UserAddedToProjectNotificationMsg(MemberInfo ProjectMember)
            : base()
        {
            _ProjectMember = ProjectMember;
        }

        /// <summary>
        /// Sets _MsgVersion to 2 so the project record is written before the member. For example,
        /// version 1 gives [MemberInfo] and version 2 gives [ProjectInfo][MemberInfo].
        /// </summary>
        public UserAddedToProjectNotificationMsg(ProjectInfo ProjectInformation, MemberInfo ProjectMember)
            : base()
        {
            _ProjectInformation = ProjectInformation;
            _ProjectMember = ProjectMember;
            _MsgVersion = 2;
        }


        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.UserAddedToProjectNotification; }
        }

        protected override void Decode(Stream ByteStream )
        {
            // The project record is read only when _MsgVersion exceeds 1. The member always
            // follows, so a reader finds it after the optional project part.
            if (_MsgVersion > 1)
            {
                base.Decode(ByteStream);
            }
            _ProjectMember = new MemberInfo();
            _ProjectMember.Decode(ByteStream);            
        }

        protected override void Encode(Stream ByteStream)
        {
            if (_MsgVersion > 1)
            {
                base.Encode(ByteStream);
            }
            _ProjectMember.Encode(ByteStream);            
        }

    }

    /// <summary>
    /// Follows the same version rule as the user added notification: the project record comes first
    /// only above version 1, then the member.
    /// </summary>
    public class UserRemovedFromProjectNotificationMsg:ProjectNotificationMsg
    {
        protected MemberInfo _ProjectMember;

        public MemberInfo ProjectMember
        {
            get { return _ProjectMember; }
        }

        protected UserRemovedFromProjectNotificationMsg()
            : base()
        {
        }

        internal UserRemovedFromProjectNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public UserRemovedFromProjectNotificationMsg(MemberInfo ProjectMember)
            : base()
        {
            _ProjectInformation = ProjectInformation;
            _ProjectMember = ProjectMember;
        }

        public UserRemovedFromProjectNotificationMsg(ProjectInfo ProjectInformation, MemberInfo ProjectMember)
            : base()
        {
            _ProjectInformation = ProjectInformation;
            _ProjectMember = ProjectMember;
            // As in the user added notification, passing a project record switches the message to
            // version 2.
            _MsgVersion = 2;
        }


        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.UserRemovedFromProjectNotification; }
        }


        protected override void Decode(Stream ByteStream)
        {
            if (_MsgVersion > 1)
            {
                base.Decode(ByteStream);
            }
            _ProjectMember = new MemberInfo();
            _ProjectMember.Decode(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            if (_MsgVersion > 1)
            {
                base.Encode(ByteStream);
            }
            _ProjectMember.Encode(ByteStream);
        }

    }
}
