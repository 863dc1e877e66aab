/*
 * Client-side entity for one line of an order, keyed by the pair OrderID and ProductID. The Order
 * setter keeps the Order reference and the OrderID foreign key in step, and also moves the line
 * between orders' Order_Details collections. Its steps follow the same order as Order.Customer.
 * Scalar setters compare, validate, notify, store and notify again.
 */
namespace SilverlightGridHierarchyUsingMVVMAndServices.Web
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.Windows.Ria.Data;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SilverlightGridHierarchyUsingMVVMAndServices.Web")]
    public sealed partial class Order_Detail : Entity
    {
        private float _discount;
        /// <summary>
        /// Lazily built reference that finds the owning order through FilterOrder.
        /// </summary>
        private EntityRef<Order> _order;
        private int _orderID;
        private int _productID;
        private short _quantity;
        private decimal _unitPrice;

        [DataMember]
        public float Discount
        {
            get { return this._discount; }
            set
            {
                if (this._discount != value)
                {
                    this.ValidateProperty("Discount", value);
                    this.RaiseDataMemberChanging("Discount");
                    this._discount = value;
                    this.RaiseDataMemberChanged("Discount");
                }
            }
        }

        [Association("Order_Order_Detail", "OrderID", "OrderID", IsForeignKey = true)]
        public Order Order
        {
            get
            {
                if (this._order == null)
                {
                    this._order = new EntityRef<Order>(this, "Order", this.FilterOrder);
                }
                return this._order.Entity;
            }
            set
            {
                // Reading through the getter ensures _order exists before the setter writes
                // _order.Entity.
                Order previous = this.Order;
                if (!object.ReferenceEquals(previous, value))
                {
                    this.ValidateProperty("Order", value);
                    if (previous != null)
                    {
                        this._order.Entity = null;
                        previous.Order_Details.Remove(this);
                    }
                    // Stored before value.Order_Details.Add so that a nested set from
                    // AttachOrder_Details meets the same reference and returns.
                    this._order.Entity = value;
                    if (value != null)
                    {
                        value.Order_Details.Add(this);
                        this.OrderID = value.OrderID;
                    }
                    else
                    {
                        // OrderID is an int key and cannot be null, so detaching resets it to 0,
                        // and the identity becomes (0, ProductID).
                        this.OrderID = 0;
                    }
                    this.RaisePropertyChanged("Order");
                }
            }
        }

        /// <summary>
        /// Half of the composite key and also the foreign key; assigning it directly leaves the
        /// Order reference and the collections unchanged.
        /// </summary>
        [DataMember]
        [Key]
        public int OrderID
        {
            get { return this._orderID; }
            set
            {
                if (this._orderID != value)
                {
                    this.ValidateProperty("OrderID", value);
                    this.RaiseDataMemberChanging("OrderID");
                    this._orderID = value;
                    this.RaiseDataMemberChanged("OrderID");
                }
            }
        }

        [Key]
        [DataMember]
        public int ProductID
        {
            get { return this._productID; }
            set
            {
                if (this._productID != value)
                {
                    this.ValidateProperty("ProductID", value);
                    this.RaiseDataMemberChanging("ProductID");
                    this._productID = value;
                    this.RaiseDataMemberChanged("ProductID");
                }
            }
        }

        /// <summary>
        /// Quantity is a short, so values run from -32768 to 32767.
        /// </summary>
        [DataMember]
        public short Quantity
        {
            get { return this._quantity; }
            set
            {
                if (this._quantity != value)
                {
                    this.ValidateProperty("Quantity", value);
                    this.RaiseDataMemberChanging("Quantity");
                    this._quantity = value;
                    this.RaiseDataMemberChanged("Quantity");
                }
            }
        }

        [DataMember]
        public decimal UnitPrice
        {
            get { return this._unitPrice; }
            set
            {
                if (this._unitPrice != value)
                {
                    this.ValidateProperty("UnitPrice", value);
                    this.RaiseDataMemberChanging("UnitPrice");
                    this._unitPrice = value;
                    this.RaiseDataMemberChanged("UnitPrice");
                }
            }
        }

        private bool FilterOrder(Order entity)
        {
            // Matches the order whose OrderID equals this line's; after detaching, a line with
            // OrderID 0 matches only an order whose OrderID is still 0.
            return entity.OrderID == this.OrderID;
        }

        public override object GetIdentity()
        {
            // Combines both key parts, so lines (10500, 11) and (10500, 42) are distinct, while
            // two objects with (10500, 11) share an identity.
            return EntityKey.Create<int, int>(this._orderID, this._productID);
        }
    }
}
