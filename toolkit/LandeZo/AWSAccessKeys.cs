/*
 * Holds a named secret key as two settable string properties.
 */
namespace LandeZo
{
    public class AWSAccessKey
    {
        public string Name { get; set; }
        public string SecretKey { get; set; }
    }

}
