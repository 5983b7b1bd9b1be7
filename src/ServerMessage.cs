/*
 * Carries messages as a type tag plus an object array, queues them under a lock, and defines the
 * event argument used for migration notifications. ServerMessage wraps either an array or a single
 * object in an array, so MessageObject reads element zero either way. ServerMessageQueue takes its
 * lock only in its own Enqueue and Dequeue, around the inherited Queue calls.
 * MigrationNotifyEventArg pairs a notify kind with an untyped info object.
 */
using System;
using System.Collections.Generic;


namespace Siemens.Automation.S7200Converter
{
    public class ServerMessage 
    {
        private MessageType m_type;
        private Object[] m_messages;

        public MessageType MessageType
        {
            get { return m_type; }
        }

        public Object[] MessageObjects
        {
            get { return m_messages; }
        }

        public Object MessageObject
        {
            // Returns the first element, so an empty array throws IndexOutOfRangeException and a
            // null array passed to the array constructor throws NullReferenceException.
            get { return m_messages[0]; }
        }

        public ServerMessage(MessageType type, Object[] messages)
        {
            m_type = type;
            m_messages = messages;
        }

        public ServerMessage(MessageType type, Object message)
        {
            m_type = type;
            // Wrapping the single object lets MessageObjects and MessageObject behave the same for
            // both constructors.
            m_messages = new Object[] { message };
        }
    }

    public class ServerMessageQueue : Queue<ServerMessage>
    {
        /// <summary>
        /// Enqueue the specified message at the tail of the queue.
        /// </summary>
        /// <param name="message">The message to add.</param>
        public void Enqueue(ServerMessage message)
        {
            lock(m_Lock)
            {
                base.Enqueue(message);
            }
        }

        /// <summary>
        /// Removes the object at the head of the queue and returns it.
        /// </summary>
        public ServerMessage Dequeue()
        {
            ServerMessage message = null;

            lock(m_Lock)
            {
                // On an empty queue Queue<T>.Dequeue throws InvalidOperationException, which
                // propagates after the lock is released.
                message = base.Dequeue();
            }

            return message;
        }

        /// <summary>
        /// Private lock object shared by Enqueue and Dequeue, so both take the same monitor.
        /// </summary>
        private object m_Lock = new Object();
    }



    public class MigrationNotifyEventArg : EventArgs
    {
        public enum EventNotifyType
        {
            ReceiveFilter = 0,
            ReceiveTitle = 1,
            ReceiveProgressStep = 2,
            ReceiveProgressMax = 3,
            ReceiveMessage = 4,
            ReceiveFinish = 5,
            ReceiveDefaulte = 6
        }

        private EventNotifyType m_NotifyType;
        private Object m_InfoObject;
        private int m_serviceID;
        private int m_messageID;

        public Object InfoObject
        {
            get { return m_InfoObject; }
            set { m_InfoObject = value; }
        }

        public EventNotifyType NotifyType
        {
            get { return m_NotifyType; }
            set { m_NotifyType = value; }
        }

        public MigrationNotifyEventArg(EventNotifyType notifyType, Object infoObject, int serviceID, int messageID)
        {
            m_messageID = messageID;
            m_serviceID = serviceID;
            m_NotifyType = notifyType;
            m_InfoObject = infoObject;
        }

        /// <summary>
        /// Chains to the full constructor with zero for both ids.
        /// </summary>
        public MigrationNotifyEventArg(EventNotifyType notifyType, Object infoObject)
            : this(notifyType, infoObject, 0, 0)
        { }


    }
}
