/*
 * Queues on-screen messages and reveals them over time. DisplayMessage stamps each message with
 * absolute show and hide times taken from Time.time. Each frame, Update first drops messages whose
 * hide time has come, then marks those whose show time has come as shown and raises MessageShown
 * once for each. Shown lists the marked ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ParkingGame.Gameplay
{
    public enum MessageStyle
    {
        Normal,
        Emergency
    }

    /// <summary>
    /// Shows short messages on screen. A message appears delay seconds after DisplayMessage, stays
    /// for duration seconds, and StopMessageDisplay removes it early by the id DisplayMessage gave.
    /// MessageShown is raised when a message appears.
    /// </summary>
    public class MessageDisplayManager : MonoBehaviour
    {
        public class Message
        {
            public int id;
            public string text;
            public float showTime;
            public float hideTime;
            public bool shown;
        }

        public static MessageDisplayManager Instance { get; private set; }

        private readonly List<Message> messages = new List<Message>();
        private int lastId = 0;

        /// <summary>
        /// The messages on screen now.
        /// </summary>
        public List<Message> Shown
        {
            get { return messages.FindAll(m => m.shown); }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public int DisplayMessage(string text, MessageStyle style = MessageStyle.Normal, float delay = 0, float duration = 2)
        {
            Message message = new Message();
            // Ids start at 1 and grow by one per call; stopping an id already removed does
            // nothing.
            message.id = ++lastId;
            message.text = text;
            message.showTime = Time.time + delay;
            // For example, delay 1 and duration 2 at Time.time 10 give show 11 and hide 13.
            message.hideTime = message.showTime + duration;
            messages.Add(message);
            return message.id;
        }

        public void StopMessageDisplay(int id)
        {
            messages.RemoveAll(m => m.id == id);
        }

        private void Update()
        {
            // Removal runs before showing, so a message with zero duration is dropped and never
            // raises MessageShown.
            messages.RemoveAll(m => m.hideTime <= Time.time);
            // FindAll returns a new list, so a handler may add or stop messages during this loop.
            foreach (Message message in messages.FindAll(m => !m.shown && m.showTime <= Time.time))
            {
                message.shown = true;
                OnMessageShown(message);
            }
        }

        public event Action<Message> MessageShown;

        private void OnMessageShown(Message message)
        {
            if (MessageShown != null)
            {
                MessageShown(message);
            }
        }
    }
}
