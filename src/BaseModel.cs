namespace Common.Utilities
{
    /// <summary>
    /// Classe base dei modelli: identificativo e stato dell'oggetto (IsNew, IsModified, IsDeleted)
    /// </summary>
    public class BaseModel
    {
        public int Id { get; set; }
        public bool IsNew { get; set; }
        public bool IsModified { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Azzera lo stato dell'oggetto
        /// </summary>
        public void ClearState()
        {
            IsNew = false;
            IsModified = false;
            IsDeleted = false;
        }
    }
}
