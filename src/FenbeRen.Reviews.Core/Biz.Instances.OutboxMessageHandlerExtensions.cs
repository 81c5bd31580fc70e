/*
 * Adds a handler type to a list kept per document kind, so one kind can map to several handlers in
 * registration order.
 */
using System;
using System.Collections.Generic;

namespace FenbeRen.Reviews.Core;


static class OutboxMessageHandler_Extensions
{
    internal static void AddOutboxMessageHandlerForDoc<THandler>(this IDictionary<string, IList<Type>> dict, string docKind)
    {
        dict.AddOutboxMessageHandlerForDoc(docKind, typeof(THandler));
    }

    internal static void AddOutboxMessageHandlerForDoc(this IDictionary<string, IList<Type>> dict, string docKind, Type handlerType)
    {
        // The list is created on first use of a key; duplicate handler types are not filtered.
        if (!dict.TryGetValue(docKind, out var list))
        {
            list = new List<Type>();
            dict[docKind] = list;
        }
        list.Add(handlerType);
    }
}
