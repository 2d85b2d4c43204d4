/*
 * Data model naming a gift package by Guid and the giving player by id and name.
 */
namespace JallaRio.ServiceClient.Models {

    public class NeedHelpItem {
        public NeedHelpItem() {
        }

        //礼包Guid
        public string Guid { get; set; }

        //送礼玩家Guid
        public string GiverId { get; set; }

        //送礼玩家姓名
        public string GiverName { get; set; }
    }
}
