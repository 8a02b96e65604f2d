using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using SERP.Framework.ApiUtils.Utils;
using SERP.Framework.Models;
using System.Linq;

namespace Narwhal.Fe.InfrastructureMvc.Business.Filters;

public class InputValidationActionFilter : IActionFilter
{
    private readonly ILogger<InputValidationActionFilter> _logger;

    public InputValidationActionFilter(ILogger<InputValidationActionFilter> logger)
    {
        _logger = logger;
    }

    public void OnActionExecuting(ActionExecutingContext context)
    {
        // When model binding or validation fails, the action never runs. The response carries the
        // errors with a 400 status.
        if (!context.ModelState.IsValid)
        {
            var errors = context.ModelState.Values.SelectMany(v => v.Errors)?.ToDictionary(v => v.Exception?.Source, v => v.ErrorMessage);
            // The first entry's key is passed as the error's leading value. When there are no
            // entries, that key is null.
            context.Result = ResponseUtils.CreateErrorResult(Code.BadRequest, errors?.FirstOrDefault().Key, errors);
            context.HttpContext.Response.StatusCode = 400;
        }
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }
}
