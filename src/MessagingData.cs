/*
 * Keeps an in-memory message list with a dirty flag. Every mutating method sets the flag and only
 * ResetDirty clears it, so callers can detect changes since their last reset. Mutators return the
 * stored list itself.
 */
using Pelrotix.Impl.Json;
using Pelrotix.Messaging;
using System;
using System.Collections.Generic;

public class MessagingData
{
    private IList<PelrotixMessage> messages;
    private bool dirty;

    public MessagingData()
    {
        messages = new List<PelrotixMessage>();
        dirty = false;
    }

    public IList<PelrotixMessage> Clear()
    {
        messages.Clear();
        dirty = true;
        return messages;
    }

    /// <summary>
    /// Appends a clone of each input message through AddMessage and returns the list passed in, not
    /// the stored one. Empty input still marks the data dirty.
    /// </summary>
    public IList<PelrotixMessage> Fill(IList<PelrotixMessage> messages)
    {
        foreach (PelrotixMessage message in messages)
            AddMessage(message.Clone());
        dirty = true;
        return messages;
    }

    public IList<PelrotixMessage> GetMessages()
    {
        return messages;
    }

    public IList<PelrotixMessage> AddMessage(PelrotixMessage message)
    {
        messages.Add(message);
        dirty = true;
        return messages;
    }

    public IList<PelrotixMessage> RemoveMessage(PelrotixMessage message)
    {
        messages.Remove(message);
        dirty = true;
        return messages;
    }

    /// <summary>
    /// Removes only the first message with a matching Id. The break right after Remove stops the
    /// enumeration over the changed list. Dirty is set even when nothing matched.
    /// </summary>
    public IList<PelrotixMessage> RemoveMessage(string messageId)
    {
        foreach (var m in messages)
        {
            if (m.Id.Equals(messageId))
            {
                messages.Remove(m);
                break;
            }
        }

        dirty = true;
        return messages;
    }

    public int Count()
    {
        return messages.Count;
    }

    public bool IsDirty()
    {
        return dirty;
    }

    public void ResetDirty()
    {
        dirty = false;
    }
}
