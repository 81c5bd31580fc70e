/*
 * Collects approval handler types per document kind. The builder gathers them in its own private
 * map, and Build registers an options configuration that copies them into
 * ReviewOptions.ApprovementHandlers. Consumers read that map through the options system.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace FenbeRen.Reviews.Core;

public class ReviewOptions
{
    public ReviewOptions()
    {
        this.ApprovementHandlers = new Dictionary<string, IList<Type>>();
    }

    public IDictionary<string, IList<Type>> ApprovementHandlers { get; }
}


public class ReviewOptionsBuilder
{
    private IDictionary<string, IList<Type>> ApprovementHandlers { get; } = new Dictionary<string, IList<Type>>();

    public ReviewOptionsBuilder(IServiceCollection services)
    {
        this.Services = services;
        this.OptionsBuilder = services.AddOptions<ReviewOptions>();
    }

    public IServiceCollection Services { get; }

    // Options Builder
    public OptionsBuilder<ReviewOptions> OptionsBuilder { get; }

    public ReviewOptionsBuilder AddDocApprovementHandler<T>(string docKind) where T : class, IDocApprovementHandler
    {
        this.ApprovementHandlers.AddOutboxMessageHandlerForDoc<T>(docKind);
        return this;
    }

    internal void Build()
    {
        // The copy runs when the options object is created, not here, and enumerates the builder's
        // map at that time; Build only queues one Configure callback.
        this.OptionsBuilder.Configure(opts =>
        {
            foreach (var (docKind, handlerTypeList) in this.ApprovementHandlers)
            {
                foreach (var handler in handlerTypeList)
                {
                    opts.ApprovementHandlers.AddOutboxMessageHandlerForDoc(docKind, handler);
                }
            }
        });
    }
}
