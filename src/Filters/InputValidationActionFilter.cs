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
            // Each error is keyed by its field, and a field's later errors by the field and "#n",
            // so no key is null and no two collide.
            var errors = context.ModelState.SelectMany(m => m.Value.Errors.Select((v, i) => (Key: i == 0 ? m.Key : $"{m.Key}#{i}", v.ErrorMessage))).ToDictionary(v => v.Key, v => v.ErrorMessage);
            // The first entry's key (its field) is passed as the error's leading value. When there
            // are no entries, that key is null.
            context.Result = ResponseUtils.CreateErrorResult(Code.BadRequest, errors.FirstOrDefault().Key, errors);
            context.HttpContext.Response.StatusCode = 400;
        }
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }
}
