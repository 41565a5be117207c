using System;
using System.Collections.Generic;

namespace GRepositories.Models
{
  /// <summary>
  /// Passes messages between colleagues: each registers callbacks on the channels it listens to
  /// (see <see cref="GRepositories.GRepositoriesMediatorMessages"/>)
  /// </summary>
  public class Mediator
  {
    private readonly Dictionary<object, List<Action<object>>> colleagues = new Dictionary<object, List<Action<object>>>();

    /// <summary>
    /// Registers a callback on a channel
    /// </summary>
    /// <param name="channel">The channel to listen to</param>
    /// <param name="callback">Called with the arguments of each message on that channel</param>
    public void Register(object channel, Action<object> callback)
    {
      List<Action<object>> callbacks;
      if (!colleagues.TryGetValue(channel, out callbacks))
      {
        callbacks = new List<Action<object>>();
        colleagues.Add(channel, callbacks);
      }
      callbacks.Add(callback);
    }

    /// <summary>
    /// Calls each callback registered on a channel
    /// </summary>
    /// <param name="channel">The channel of the message</param>
    /// <param name="args">The message, such as a <see cref="StatusUpdate"/></param>
    public void NotifyColleagues(object channel, object args)
    {
      List<Action<object>> callbacks;
      if (colleagues.TryGetValue(channel, out callbacks))
      {
        foreach (Action<object> callback in callbacks.ToArray())
        {
          callback(args);
        }
      }
    }
  }
}
