/*
 * Five parameterless actions, each returning the default view found by its action name, with no
 * model and no other logic.
 */
using Microsoft.AspNetCore.Mvc;

namespace Example.Controllers;

public class HomeController : Controller
{
    public IActionResult Privacy() => View();
    public IActionResult AboutUs() => View();
    public IActionResult Contact() => View();
    public IActionResult Error404() => View();

    /// <summary>
    /// The library's shared Error view.
    /// </summary>
    public IActionResult Error() => View();
}
