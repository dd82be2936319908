/*
 * Waiting senders register a PendingReply in a locked list; the socket's receive handler completes
 * the oldest matching waiter, then appends the message to a queue drained by one pool worker at a
 * time. The dispatching flag, guarded by the queue's own lock, keeps a second Dispatch loop from
 * starting, which preserves arrival order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace PelnorenLib.General
{
    /// <summary>
    /// Sends commands over one socket and pairs each synced command with the first message bearing
    /// its reply key. Every incoming message, replies included, is then raised as MessageReceived,
    /// in order, on a pool thread rather than the socket's reader, so handlers may send synced
    /// commands themselves. Sends block while the socket's ack window is full (see MessageSocket).
    /// </summary>
    internal class CommandQueue : ICommandQueue
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly object waitersLock = new object();
        private readonly List<PendingReply> waiters = new List<PendingReply>();
        private readonly Queue<Message> incoming = new Queue<Message>();
        /// <summary>
        /// True while a Dispatch worker owns the queue; read and written only under the lock on
        /// incoming.
        /// </summary>
        private bool dispatching;

        public IMessageSocket MessageSocket { get; }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public CommandQueue(IMessageSocket messageSocket)
        {
            MessageSocket = messageSocket;
            messageSocket.MessageReceived += MessageSocketMessageReceived;
        }

        public Message SendSynced(Message message, ushort replyKey, int timeout)
        {
            using (var pending = new PendingReply(replyKey))
            {
                lock (waitersLock)
                {
                    // Registered before sending so a reply that arrives right after the write is
                    // not missed.
                    waiters.Add(pending);
                }

                try
                {
                    MessageSocket.SendMessage(message);
                    // Wait takes milliseconds; false means it ran out before the receive handler
                    // set Done.
                    if (!pending.Done.Wait(timeout))
                    {
                        throw new TimeoutException($"No reply 0x{replyKey:X4} to message 0x{message.Key:X4} within {timeout} ms.");
                    }
                    return pending.Reply;
                }
                finally
                {
                    lock (waitersLock)
                    {
                        // Removal happens on every exit and under the same lock the handler uses
                        // to set Done, so the event is never set after the using block disposes
                        // it; a late reply then matches no waiter.
                        waiters.Remove(pending);
                    }
                }
            }
        }

        public void SendAsync(Message message)
        {
            MessageSocket.SendMessage(message);
        }

        private void MessageSocketMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            lock (waitersLock)
            {
                // Only a waiter without a reply matches, so two waiters for the same key are
                // served oldest first, one per message.
                var pending = waiters.Find(x => x.Reply == null && x.ReplyKey == e.Message.Key);
                if (pending != null)
                {
                    pending.Reply = e.Message;
                    pending.Done.Set();
                }
            }

            lock (incoming)
            {
                incoming.Enqueue(e.Message);
                if (dispatching)
                {
                    // A worker is already draining the queue and will pick this message up.
                    return;
                }
                dispatching = true;
            }
            ThreadPool.QueueUserWorkItem(_ => Dispatch());
        }

        private void Dispatch()
        {
            while (true)
            {
                Message message;
                lock (incoming)
                {
                    if (incoming.Count == 0)
                    {
                        // Clearing the flag under the enqueue lock means a message added just
                        // afterwards starts a new worker, so none is left undelivered.
                        dispatching = false;
                        return;
                    }
                    message = incoming.Dequeue();
                }

                try
                {
                    MessageReceived?.Invoke(this, new MessageReceivedEventArgs(message));
                }
                catch (Exception ex)
                {
                    // A failing handler is logged and the loop goes on with the next message.
                    log.Warn(ex, "Handling message {0} failed.", message);
                }
            }
        }

        private sealed class PendingReply : IDisposable
        {
            public PendingReply(ushort replyKey)
            {
                ReplyKey = replyKey;
            }

            public ushort ReplyKey { get; }

            public Message Reply { get; set; }

            public ManualResetEventSlim Done { get; } = new ManualResetEventSlim();

            public void Dispose()
            {
                Done.Dispose();
            }
        }
    }
}
