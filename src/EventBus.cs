/*
 * Delivers event objects from publishers to subscribers through a static dictionary keyed by the
 * generic type argument, with one multicast delegate per key. Subscribe adds a handler to that
 * delegate, Unsubscribe removes one, and Publish calls the whole chain at once on the caller's
 * thread, in the order the handlers subscribed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 简易事件总线 - 基于 C# delegate + Dictionary 实现
/// 用途：解耦网络层和表现层
/// </summary>
public static class EventBus
{
    // 存储所有事件的监听器：EventType → delegate（该类型的所有回调）
    private static Dictionary<Type, Delegate> listeners = new Dictionary<Type, Delegate>();

    /// <summary>
    /// 订阅事件。
    /// 示例：EventBus.Subscribe<CardDrawnEvent>(OnCardDrawn);
    /// </summary>
    public static void Subscribe<T>(Action<T> handler) where T : class
    {
        Type eventType = typeof(T);
        if (!listeners.ContainsKey(eventType))
        {
            listeners[eventType] = null;
        }
        // Adding the same handler twice makes it run twice for each publish; Unsubscribe removes
        // only one of those copies.
        listeners[eventType] = Delegate.Combine(listeners[eventType], handler);
    }

    /// <summary>
    /// 取消订阅事件。
    /// 示例：EventBus.Unsubscribe<CardDrawnEvent>(OnCardDrawn);
    /// </summary>
    public static void Unsubscribe<T>(Action<T> handler) where T : class
    {
        Type eventType = typeof(T);
        if (listeners.ContainsKey(eventType))
        {
            // Removing the last handler leaves the key with a null delegate, which Publish skips.
            listeners[eventType] = Delegate.Remove(listeners[eventType], handler);
        }
    }

    /// <summary>
    /// 发布事件（触发所有订阅者）。
    /// 示例：EventBus.Publish(new CardDrawnEvent(cardData, targetSeatId));
    /// </summary>
    public static void Publish<T>(T eventData) where T : class
    {
        Type eventType = typeof(T);
        // The key is the static type T, so Publish<Base> does not reach Subscribe<Derived>
        // handlers; a handler that throws stops those after it.
        if (listeners.ContainsKey(eventType) && listeners[eventType] != null)
        {
            ((Action<T>)listeners[eventType]).Invoke(eventData);
        }
    }
}
