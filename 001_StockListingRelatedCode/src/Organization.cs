/*
 * Holds one row of the Organization table, filled by Dapper from columns with matching names;
 * MainForm uses only StockListing, QueryRule and OrganizationID.
 */
using System;

namespace StockListingRelatedCode
{
    /// <summary>
    /// 表Organization的实体类
    /// </summary>
    public class Organization
    {
        #region Model
        public string OrganizationID { get; set; }
        public string FullName { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// sbyte limits these code fields to the range -128 to 127.
        /// </summary>
        public sbyte OrgLevel { get; set; }
        public string RegionID { get; set; }
        public sbyte RegionLevel { get; set; }
        public sbyte SocialSystem { get; set; }
        public string DepartmentID { get; set; }
        public string IndustryID { get; set; }
        /// <summary>
        /// MainForm updates QueryRule only on rows where this equals 12.
        /// </summary>
        public sbyte StockListing { get; set; }
        /// <summary>
        /// Nullable, so a NULL column value can be held as null.
        /// </summary>
        public DateTime? ListedDate { get; set; }
        public string ChiefPeopleID { get; set; }
        public string Code { get; set; }
        public string Homepage { get; set; }
        public string OfficeAddress { get; set; }
        public string MediaID { get; set; }
        public string Weibo { get; set; }
        public string WeChat { get; set; }
        public string Summary { get; set; }
        public string MainBusiness { get; set; }
        public string BusinessScope { get; set; }
        public string History { get; set; }
        public string Email { get; set; }
        public string Secretary { get; set; }
        public string SecretaryTel { get; set; }
        public string SecretaryFax { get; set; }
        public string SecretaryEmail { get; set; }
        public string SecurityConsultant { get; set; }
        /// <summary>
        /// MainForm prefixes this with a double quote unless it is blank or already starts with
        /// one; Util.DecodeRule splits such rules at each )-( sequence.
        /// </summary>
        public string QueryRule { get; set; }
        public Boolean IsDisabled { get; set; }
        public string IssueID { get; set; }
        public Boolean IsGlobal { get; set; }
        public string Tags { get; set; }
        /// <summary>
        /// Nullable like ModifyTime, so a missing status stays null rather than 0.
        /// </summary>
        public sbyte? Status { get; set; }
        public DateTime? ModifyTime { get; set; }
        #endregion
    }
}
