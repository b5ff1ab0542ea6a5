/*
 * Fixed string keys for app event parameters, each an fb_ prefixed name. Being const, each value
 * is copied into calling code at compile time, so changing one also needs those callers rebuilt.
 */
namespace Facebook.Unity
{
    public static class AppEventParameterName
    {
        public const string ContentID = "fb_content_id";
        public const string ContentType = "fb_content_type";
        public const string Currency = "fb_currency";
        public const string Description = "fb_description";
        public const string Level = "fb_level";
        public const string MaxRatingValue = "fb_max_rating_value";
        public const string NumItems = "fb_num_items";
        public const string PaymentInfoAvailable = "fb_payment_info_available";
        public const string RegistrationMethod = "fb_registration_method";
        public const string SearchString = "fb_search_string";
        public const string Success = "fb_success";
    }
}
