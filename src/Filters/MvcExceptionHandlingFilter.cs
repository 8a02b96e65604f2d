/*
 * Catches exceptions thrown by MVC actions. It logs each one with the action name prefixed to its
 * message, marks it handled and renders the Error view instead.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;

namespace Narwhal.Fe.InfrastructureMvc.Business.Filters;

public class MvcExceptionHandlingFilter : IExceptionFilter
{
    private readonly ILogger<MvcExceptionHandlingFilter> _logger;

    public MvcExceptionHandlingFilter(ILogger<MvcExceptionHandlingFilter> logger)
    {
        _logger = logger;
    }

    public virtual void OnException(ExceptionContext context)
    {
        var actionName = context.RouteData.Values["action"].ToString();
        var exception = context.Exception;
        _logger.LogError(exception, actionName + exception.Message);

        // Marking the exception handled stops it from propagating further up the pipeline.
        context.ExceptionHandled = true;
        context.Result = new ViewResult { ViewName = "Error" };
    }
}
