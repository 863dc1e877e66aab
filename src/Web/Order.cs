/*
 * Client-side entity for one order, holding its own fields, a reference to its customer and a
 * lazily built collection of its detail lines. The Customer setter keeps the Customer reference
 * and the CustomerID foreign key in step, and also moves this order between customers' Orders
 * collections. The Order_Details collection follows the Customer side's pattern, matching detail
 * lines on OrderID. Scalar properties share the compare, validate, notify-changing, store,
 * notify-changed sequence, so assigning an equal value raises nothing. OrderID is both the key and
 * the identity.
 */
namespace SilverlightGridHierarchyUsingMVVMAndServices.Web
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.Windows.Ria.Data;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SilverlightGridHierarchyUsingMVVMAndServices.Web")]
    public sealed partial class Order : Entity
    {
        /// <summary>
        /// Created on first read of Customer, holding FilterCustomer as the rule for matching this
        /// order to its customer.
        /// </summary>
        private EntityRef<Customer> _customer;
        private string _customerID;
        private Nullable<int> _employeeID;
        private Nullable<decimal> _freight;
        private EntityCollection<Order_Detail> _order_Details;
        private Nullable<DateTime> _orderDate;
        private int _orderID;
        private Nullable<DateTime> _requiredDate;
        private string _shipAddress;
        private string _shipCity;
        private string _shipCountry;
        private string _shipName;
        private Nullable<DateTime> _shippedDate;
        private string _shipPostalCode;
        private string _shipRegion;
        private Nullable<int> _shipVia;

        [Association("Customer_Order", "CustomerID", "CustomerID", IsForeignKey = true)]
        public Customer Customer
        {
            get
            {
                if (this._customer == null)
                {
                    this._customer = new EntityRef<Customer>(this, "Customer", this.FilterCustomer);
                }
                return this._customer.Entity;
            }
            set
            {
                // Reading through the getter first guarantees _customer exists, so the later
                // writes to _customer.Entity cannot hit a null field.
                Customer previous = this.Customer;
                // Reference comparison, not key comparison: reassigning the same Customer object
                // does nothing, but a different object with the same CustomerID still goes through
                // the full move.
                if (!object.ReferenceEquals(previous, value))
                {
                    this.ValidateProperty("Customer", value);
                    if (previous != null)
                    {
                        // The old customer is unlinked and then loses this order from its Orders
                        // collection, so neither side keeps pointing at the other.
                        this._customer.Entity = null;
                        previous.Orders.Remove(this);
                    }
                    // The new reference is stored before value.Orders.Add, so if that Add invokes
                    // AttachOrders, the nested Customer set finds the same object already in place
                    // and returns.
                    this._customer.Entity = value;
                    if (value != null)
                    {
                        value.Orders.Add(this);
                        // Copying the key keeps the foreign key in agreement with the reference;
                        // moving an order from a customer with ID "AAAAA" to one with "BBBBB"
                        // leaves CustomerID as "BBBBB".
                        this.CustomerID = value.CustomerID;
                    }
                    else
                    {
                        // With no customer the foreign key is cleared too, so FilterCustomer no
                        // longer matches a customer by the old ID.
                        this.CustomerID = null;
                    }
                    // Customer is not a data member, so it raises a plain property change rather
                    // than the data-member pair used by the scalar setters.
                    this.RaisePropertyChanged("Customer");
                }
            }
        }

        /// <summary>
        /// Foreign key to Customer.CustomerID with the same five-character limit; setting it
        /// directly does not touch the Customer reference or either Orders collection.
        /// </summary>
        [DataMember]
        [StringLength(5)]
        public string CustomerID
        {
            get { return this._customerID; }
            set
            {
                if (this._customerID != value)
                {
                    this.ValidateProperty("CustomerID", value);
                    this.RaiseDataMemberChanging("CustomerID");
                    this._customerID = value;
                    this.RaiseDataMemberChanged("CustomerID");
                }
            }
        }

        /// <summary>
        /// Nullable comparison in the setter treats two nulls as equal, and null versus any number
        /// as a change.
        /// </summary>
        [DataMember]
        public Nullable<int> EmployeeID
        {
            get { return this._employeeID; }
            set
            {
                if (this._employeeID != value)
                {
                    this.ValidateProperty("EmployeeID", value);
                    this.RaiseDataMemberChanging("EmployeeID");
                    this._employeeID = value;
                    this.RaiseDataMemberChanged("EmployeeID");
                }
            }
        }

        /// <summary>
        /// Decimal equality ignores scale, so replacing a stored 12.5 with 12.50 counts as no
        /// change and raises nothing.
        /// </summary>
        [DataMember]
        public Nullable<decimal> Freight
        {
            get { return this._freight; }
            set
            {
                if (this._freight != value)
                {
                    this.ValidateProperty("Freight", value);
                    this.RaiseDataMemberChanging("Freight");
                    this._freight = value;
                    this.RaiseDataMemberChanged("Freight");
                }
            }
        }

        [Association("Order_Order_Detail", "OrderID", "OrderID")]
        public EntityCollection<Order_Detail> Order_Details
        {
            get
            {
                if (this._order_Details == null)
                {
                    // The detail collection uses FilterOrder_Details for membership, and sets or
                    // clears each joining or leaving line's Order through the attach and detach
                    // callbacks.
                    this._order_Details = new EntityCollection<Order_Detail>(this, "Order_Details", this.FilterOrder_Details, this.AttachOrder_Details, this.DetachOrder_Details);
                }
                return this._order_Details;
            }
        }

        /// <summary>
        /// DateTime equality compares ticks only, so a value that differs just in DateTimeKind is
        /// treated as unchanged.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> OrderDate
        {
            get { return this._orderDate; }
            set
            {
                if (this._orderDate != value)
                {
                    this.ValidateProperty("OrderDate", value);
                    this.RaiseDataMemberChanging("OrderDate");
                    this._orderDate = value;
                    this.RaiseDataMemberChanged("OrderDate");
                }
            }
        }

        /// <summary>
        /// Key of the order, returned by GetIdentity and matched against each detail line's OrderID
        /// in FilterOrder_Details.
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

        [DataMember]
        public Nullable<DateTime> RequiredDate
        {
            get { return this._requiredDate; }
            set
            {
                if (this._requiredDate != value)
                {
                    this.ValidateProperty("RequiredDate", value);
                    this.RaiseDataMemberChanging("RequiredDate");
                    this._requiredDate = value;
                    this.RaiseDataMemberChanged("RequiredDate");
                }
            }
        }

        [StringLength(60)]
        [DataMember]
        public string ShipAddress
        {
            get { return this._shipAddress; }
            set
            {
                if (this._shipAddress != value)
                {
                    this.ValidateProperty("ShipAddress", value);
                    this.RaiseDataMemberChanging("ShipAddress");
                    this._shipAddress = value;
                    this.RaiseDataMemberChanged("ShipAddress");
                }
            }
        }

        [DataMember]
        [StringLength(15)]
        public string ShipCity
        {
            get { return this._shipCity; }
            set
            {
                if (this._shipCity != value)
                {
                    this.ValidateProperty("ShipCity", value);
                    this.RaiseDataMemberChanging("ShipCity");
                    this._shipCity = value;
                    this.RaiseDataMemberChanged("ShipCity");
                }
            }
        }

        [DataMember]
        [StringLength(15)]
        public string ShipCountry
        {
            get { return this._shipCountry; }
            set
            {
                if (this._shipCountry != value)
                {
                    this.ValidateProperty("ShipCountry", value);
                    this.RaiseDataMemberChanging("ShipCountry");
                    this._shipCountry = value;
                    this.RaiseDataMemberChanged("ShipCountry");
                }
            }
        }

        [DataMember]
        [StringLength(40)]
        public string ShipName
        {
            get { return this._shipName; }
            set
            {
                if (this._shipName != value)
                {
                    this.ValidateProperty("ShipName", value);
                    this.RaiseDataMemberChanging("ShipName");
                    this._shipName = value;
                    this.RaiseDataMemberChanged("ShipName");
                }
            }
        }

        [DataMember]
        public Nullable<DateTime> ShippedDate
        {
            get { return this._shippedDate; }
            set
            {
                if (this._shippedDate != value)
                {
                    this.ValidateProperty("ShippedDate", value);
                    this.RaiseDataMemberChanging("ShippedDate");
                    this._shippedDate = value;
                    this.RaiseDataMemberChanged("ShippedDate");
                }
            }
        }

        [StringLength(10)]
        [DataMember]
        public string ShipPostalCode
        {
            get { return this._shipPostalCode; }
            set
            {
                if (this._shipPostalCode != value)
                {
                    this.ValidateProperty("ShipPostalCode", value);
                    this.RaiseDataMemberChanging("ShipPostalCode");
                    this._shipPostalCode = value;
                    this.RaiseDataMemberChanged("ShipPostalCode");
                }
            }
        }

        [StringLength(15)]
        [DataMember]
        public string ShipRegion
        {
            get { return this._shipRegion; }
            set
            {
                if (this._shipRegion != value)
                {
                    this.ValidateProperty("ShipRegion", value);
                    this.RaiseDataMemberChanging("ShipRegion");
                    this._shipRegion = value;
                    this.RaiseDataMemberChanged("ShipRegion");
                }
            }
        }

        [DataMember]
        public Nullable<int> ShipVia
        {
            get { return this._shipVia; }
            set
            {
                if (this._shipVia != value)
                {
                    this.ValidateProperty("ShipVia", value);
                    this.RaiseDataMemberChanging("ShipVia");
                    this._shipVia = value;
                    this.RaiseDataMemberChanged("ShipVia");
                }
            }
        }

        private bool FilterCustomer(Customer entity)
        {
            // An order whose CustomerID is null matches only a customer whose CustomerID is also
            // null.
            return entity.CustomerID == this.CustomerID;
        }

        private void AttachOrder_Details(Order_Detail entity)
        {
            // Routes through Order_Detail.Order's setter, which, when the line points elsewhere,
            // also copies this order's OrderID into the line.
            entity.Order = this;
        }

        private void DetachOrder_Details(Order_Detail entity)
        {
            // Clearing through the setter also resets the line's OrderID to 0 when the line
            // pointed at this order.
            entity.Order = null;
        }

        private bool FilterOrder_Details(Order_Detail entity)
        {
            // A detail line with OrderID 10500 belongs here only if this order's OrderID is 10500;
            // an order still at the default 0 matches lines whose OrderID was reset to 0.
            return entity.OrderID == this.OrderID;
        }

        public override object GetIdentity()
        {
            // Boxes the int key, so identity is the order number alone.
            return this._orderID;
        }
    }
}
