using Microsoft.AspNetCore.Mvc;

namespace CoreService.Controllers
{
    /// <summary>
    /// Service controller class.
    /// </summary>
    [Route("api/")]
    [ApiController]
    public class ServiceController : ControllerBase
    {
        /// <summary>
        /// Get running state.
        /// </summary>
        /// <returns></returns>
        [Route("running")]
        [HttpGet]
        public IActionResult GetRunning()
        {
            // The body is always empty, so a 200 response only shows the host is up and routing
            // requests; it checks no downstream API.
            return Ok();
        }
    }
}
