/*
 * Holds line name and employee number; a user counts as logged in only while the employee number
 * is non-blank.
 */
namespace KeyboardBacklight
{
    class UserContext
    {
        public bool IsLogin => string.IsNullOrWhiteSpace(EmployeeNumber) == false;

        /// <summary>
        /// 线体名称
        /// </summary>
        public string LineName { get; set; }
        /// <summary>
        /// 当前用户
        /// </summary>
        public string EmployeeNumber { get; set; }
    }
}
