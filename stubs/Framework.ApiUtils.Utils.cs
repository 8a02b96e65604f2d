// Stand-in for the SERP framework, which no registry serves: the JSON error response.
using Microsoft.AspNetCore.Mvc;
using SERP.Framework.Models;

namespace SERP.Framework.ApiUtils.Utils;

public static class ResponseUtils
{
    public static IActionResult CreateErrorResult(Code code, string message, object data) => new JsonResult(new { code, message, data });
}
