namespace Velviza.FRS.Logger
{
    using System;

    /// <summary>
    /// Used to save data to the backup file.
    /// </summary>
    public class BackUpData : object
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BackUpData"/> class.
        /// </summary>
        public BackUpData()
        {
            Name = string.Empty;
            Data = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackUpData"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="data">The data.</param>
        public BackUpData(string name, string data)
        {
            Name = name;
            Data = data;
        }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data that the object maps the name to.
        /// </summary>
        public String Data
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the name and the data separated by a comma.
        /// </summary>
        /// <returns>
        /// The name and the data of the object.
        /// </returns>
        public override string ToString()
        {
            return Name + "," + Data;
        }
    }
}
