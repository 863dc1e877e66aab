/*
 * Client-side entity for one customer record, with eleven string properties and a lazily built
 * collection of its orders. Each writable property follows one sequence: compare, validate against
 * its attribute rules, raise a changing notice, store, then raise a changed notice. An equal value
 * therefore causes no validation and no events. The Orders collection admits orders whose
 * CustomerID matches this one, and its attach and detach callbacks keep each Order's Customer
 * reference in step. CustomerID serves both as the key and as the identity handed to the entity
 * framework.
 */
namespace SilverlightGridHierarchyUsingMVVMAndServices.Web
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.Windows.Ria.Data;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SilverlightGridHierarchyUsingMVVMAndServices.Web")]
    public sealed partial class Customer : Entity
    {
        private string _address;
        private string _city;
        private string _companyName;
        private string _contactName;
        private string _contactTitle;
        private string _country;
        private string _customerID;
        private string _fax;
        /// <summary>
        /// Left null until Orders is first read; the getter then builds it once and reuses it for
        /// the life of the entity.
        /// </summary>
        private EntityCollection<Order> _orders;
        private string _phone;
        private string _postalCode;
        private string _region;

        /// <summary>
        /// The length limit is checked by ValidateProperty in the setter, so a 61-character address
        /// is measured against the 60 limit while the field still holds the old value.
        /// </summary>
        [StringLength(60)]
        [DataMember]
        public string Address
        {
            get { return this._address; }
            set
            {
                // String inequality compares content, so assigning a different string object with
                // the same characters returns here with no events, while a change from null to
                // empty text counts as a change.
                if (this._address != value)
                {
                    // Validation runs first so the checks see the proposed value while the old one
                    // is still stored and no change has been announced.
                    this.ValidateProperty("Address", value);
                    this.RaiseDataMemberChanging("Address");
                    this._address = value;
                    this.RaiseDataMemberChanged("Address");
                }
            }
        }

        [StringLength(15)]
        [DataMember]
        public string City
        {
            get { return this._city; }
            set
            {
                if (this._city != value)
                {
                    this.ValidateProperty("City", value);
                    this.RaiseDataMemberChanging("City");
                    this._city = value;
                    this.RaiseDataMemberChanged("City");
                }
            }
        }

        [DataMember]
        [StringLength(40)]
        public string CompanyName
        {
            get { return this._companyName; }
            set
            {
                if (this._companyName != value)
                {
                    this.ValidateProperty("CompanyName", value);
                    this.RaiseDataMemberChanging("CompanyName");
                    this._companyName = value;
                    this.RaiseDataMemberChanged("CompanyName");
                }
            }
        }

        [DataMember]
        [StringLength(30)]
        public string ContactName
        {
            get { return this._contactName; }
            set
            {
                if (this._contactName != value)
                {
                    this.ValidateProperty("ContactName", value);
                    this.RaiseDataMemberChanging("ContactName");
                    this._contactName = value;
                    this.RaiseDataMemberChanged("ContactName");
                }
            }
        }

        [StringLength(30)]
        [DataMember]
        public string ContactTitle
        {
            get { return this._contactTitle; }
            set
            {
                if (this._contactTitle != value)
                {
                    this.ValidateProperty("ContactTitle", value);
                    this.RaiseDataMemberChanging("ContactTitle");
                    this._contactTitle = value;
                    this.RaiseDataMemberChanged("ContactTitle");
                }
            }
        }

        [StringLength(15)]
        [DataMember]
        public string Country
        {
            get { return this._country; }
            set
            {
                if (this._country != value)
                {
                    this.ValidateProperty("Country", value);
                    this.RaiseDataMemberChanging("Country");
                    this._country = value;
                    this.RaiseDataMemberChanged("Country");
                }
            }
        }

        /// <summary>
        /// Key of the entity and the value GetIdentity returns; it is also what each Order's
        /// CustomerID is compared with, so changing it alters which orders FilterOrders matches.
        /// </summary>
        [DataMember]
        [StringLength(5)]
        [Key]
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

        [StringLength(24)]
        [DataMember]
        public string Fax
        {
            get { return this._fax; }
            set
            {
                if (this._fax != value)
                {
                    this.ValidateProperty("Fax", value);
                    this.RaiseDataMemberChanging("Fax");
                    this._fax = value;
                    this.RaiseDataMemberChanged("Fax");
                }
            }
        }

        [Association("Customer_Order", "CustomerID", "CustomerID")]
        public EntityCollection<Order> Orders
        {
            get
            {
                if (this._orders == null)
                {
                    // The collection is given this entity as owner, the association name, and
                    // three callbacks: FilterOrders decides membership, while AttachOrders and
                    // DetachOrders run as orders join or leave.
                    this._orders = new EntityCollection<Order>(this, "Orders", this.FilterOrders, this.AttachOrders, this.DetachOrders);
                }
                return this._orders;
            }
        }

        [StringLength(24)]
        [DataMember]
        public string Phone
        {
            get { return this._phone; }
            set
            {
                if (this._phone != value)
                {
                    this.ValidateProperty("Phone", value);
                    this.RaiseDataMemberChanging("Phone");
                    this._phone = value;
                    this.RaiseDataMemberChanged("Phone");
                }
            }
        }

        [DataMember]
        [StringLength(10)]
        public string PostalCode
        {
            get { return this._postalCode; }
            set
            {
                if (this._postalCode != value)
                {
                    this.ValidateProperty("PostalCode", value);
                    this.RaiseDataMemberChanging("PostalCode");
                    this._postalCode = value;
                    this.RaiseDataMemberChanged("PostalCode");
                }
            }
        }

        [StringLength(15)]
        [DataMember]
        public string Region
        {
            get { return this._region; }
            set
            {
                if (this._region != value)
                {
                    this.ValidateProperty("Region", value);
                    this.RaiseDataMemberChanging("Region");
                    this._region = value;
                    this.RaiseDataMemberChanged("Region");
                }
            }
        }

        private void AttachOrders(Order entity)
        {
            // When reached from Order.Customer's setter, that setter has already stored this
            // customer, so this nested set finds the same reference and returns without repeating
            // the work.
            entity.Customer = this;
        }

        private void DetachOrders(Order entity)
        {
            // If the order still points here, Order.Customer's setter receiving null also clears
            // that order's CustomerID.
            entity.Customer = null;
        }

        private bool FilterOrders(Order entity)
        {
            // An order with CustomerID "XYZ12" belongs here only when this customer's CustomerID
            // is also "XYZ12"; two null IDs also compare equal.
            return entity.CustomerID == this.CustomerID;
        }

        public override object GetIdentity()
        {
            // Returns the raw key field, so two Customer objects carrying the same CustomerID
            // report the same identity.
            return this._customerID;
        }
    }
}
