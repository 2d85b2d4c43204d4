/*
 * Holds one stall cell's item: position, item id, quantity, price, level limit, post flag, buyer
 * and post time, plus a status and a sync state. All are plain get/set properties. Verify checks
 * whether the item fits a stall with a given cell count, with looser rules for deleted or sold
 * items.
 */
using System;

namespace JallaRio.ServiceClient.StallService {
    public class StallItem {

        public StallItem() {
        }

        /// <summary>
        /// Values are fixed explicitly, e.g. Sold is 3.
        /// </summary>
        public enum StallItemStatus {
            New = 0,
            Deleted = 1,
            PriceChanged = 2,
            Sold = 3
        }

        /// <summary>
        /// The default is Sync, the first member.
        /// </summary>
        public enum SyncStatus {
            Sync,

            OutSync_New,
            OutSync_Modify,
            OutSync_Delete
        }

        ushort _position;
        ushort _itemId;
        /// <summary>
        /// A byte, but Verify allows only 1 to 10 for live items.
        /// </summary>
        byte _quantity;
        /// <summary>
        /// A ushort, so at most 65535; Verify requires it to be above zero for live items.
        /// </summary>
        ushort _price;

        byte _minLevel;

        //玩家已不需等待刷新
        bool _isPost;
        string _buyer;
        DateTime _postTime;

        /// <summary>
        /// Items start as New, which Verify treats as a live item.
        /// </summary>
        StallItemStatus _status = StallItemStatus.New;

        /// <summary>
        /// 在市场中的位置
        /// </summary>
        public ushort Position {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// 物品Id
        /// </summary>
        public ushort ItemId {
            get { return _itemId; }
            set { _itemId = value; }
        }

        /// <summary>
        /// 物品数量
        /// </summary>
        public byte Quantity {
            get { return _quantity; }
            set { _quantity = value; }
        }

        /// <summary>
        /// 物品单价
        /// </summary>
        public ushort Price {
            get { return _price; }
            set { _price = value; }
        }

        /// <summary>
        /// 玩家等级限制
        /// </summary>
        public byte MinLevel {
            get { return _minLevel; }
            set { _minLevel = value; }
        }

        /// <summary>
        /// 玩家已不需等待刷新
        /// </summary>
        public bool IsPost {
            get { return _isPost; }
            set { _isPost = value; }
        }

        /// <summary>
        /// 买家Id
        /// </summary>
        public string Buyer {
            get { return _buyer; }
            set { _buyer = value; }
        }

        public DateTime PostTime {
            get { return _postTime; }
            set { _postTime = value; }
        }

        /// <summary>
        /// 物品状态
        /// </summary>
        public StallItemStatus Status {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// 同步状态
        /// </summary>
        public SyncStatus Sync { get; set; }

        /// <summary>
        /// 物品的买家是我
        /// </summary>
        public bool BuyerIsMe { get; set; }

        /// <summary>
        /// Positions are 1-based, from 1 to cellCount. Deleted or sold items need only a valid
        /// position; all others also need price above 0 and quantity 1 to 10. E.g. with cellCount
        /// 8, position 0 or 9 fails, and position 3 with quantity 11 fails unless the item is
        /// Deleted or Sold.
        /// </summary>
        public bool Verify(int cellCount) {
            if ((_status == StallItemStatus.Deleted) || (_status == StallItemStatus.Sold)) {
                return (_position > 0) && (_position <= cellCount);
            }

            return (_position > 0) && (_position <= cellCount) && (_price > 0) && (_quantity > 0) && (_quantity <= 10);
        }
    }
}
