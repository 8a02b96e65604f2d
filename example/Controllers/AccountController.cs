/*
 * Three actions that each return their default view, with no model.
 */
using Microsoft.AspNetCore.Mvc;

namespace Example.Controllers;

public class AccountController : Controller
{
    public IActionResult Login() => View();
    public IActionResult ForgetPassword() => View();
    public IActionResult SignUp() => View();
}
