/*
 * Registers the review services in the container: a host pre-run step, scoped business services
 * and adaptors, and a singleton graph renderer. It then lets the caller add document approval
 * handlers through a ReviewOptionsBuilder and turns them into ReviewOptions configuration. The
 * returned OptionsBuilder allows further configuration of the same options.
 */
using Itminus.FunFlows.Flows;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using FenbeRen.Reviews.Core.DocAdaptors;
using FenbeRen.Reviews.Core.Definitions;
using FenbeRen.Reviews.Core.Hooks;
using FenbeRen.Reviews.Core.Instances;
using FenbeRen.Zero.Core;

namespace FenbeRen.Reviews.Core;



public static class ServiceCollectionExtensions
{
    // Add ReviewsCore
    public static OptionsBuilder<ReviewOptions> AddReviewsCore(
        this IServiceCollection services,
        Action<ReviewOptionsBuilder> config)
    {
        services.AddHostPreRun<ReviewFlowsHostPreRun>();
        services.AddScoped<IFlowDefinitionDesignerBiz, FlowDefinitionDesignerBiz>();
        services.AddScoped<IReviewFlowInstanceBiz, ReviewFlowInstanceBiz>();
        services.AddScoped<IReviewsTodoBiz, ReviewsTodoBiz>();
        services.AddScoped<IFlowSelectionBiz, FlowSelectionBiz>();

        services.AddSingleton<IFlowDotGraphRender, DefaultFlowDotRender>();

        // The Outbox Doc Approvement Handler
        services.AddScoped<IOutboxDocApprovementHandler, OutboxDocApprovementHandler>();

        services.AddScoped<IDocCommitAdaptor, DefaultDocCommitReviewsAdaptor>();

        var optionsBuilder = new ReviewOptionsBuilder(services);

        // ApprovementHandlers
        if (config is not null)
        {
            config(optionsBuilder);
        }

        // Build must follow the config callback, since it queues the copy of the handlers
        // registered there; a null config still yields an empty handler map.
        optionsBuilder.Build();

        // return
        return optionsBuilder.OptionsBuilder;
    }

}
