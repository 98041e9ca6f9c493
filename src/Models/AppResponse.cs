/*
 * Holds a status from AppConstant.ResponseStatus, an error text and a URL.
 */
namespace MelnoVo.Models;

public class AppResponse
{
    public AppConstant.ResponseStatus Success { get; set; }

    public string ErrorText { get; set; }

    public string url { get; set; }
}
