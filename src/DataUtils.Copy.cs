/*
 * Copies data between objects, lists and DataTables by reflection or JSON, matching properties by
 * name (in IsModifiedObject, by position). CloneObject builds a new T from an S and recurses into
 * lists, arrays and nested classes by invoking itself generically. PropertiesSet and
 * CopyPropertiesTo copy flat values only, and CopyList and CopyList2 apply them item by item.
 * ConvertToDataTable uses CreateDataTable for the columns and then FillData or FillDataString for
 * each row, while ConvertDataTableToCollection and DataRowToCustomObject go back from rows to
 * objects. The CompareUtils type tests (IsSimpleType, IsIList, IsArray, IsClass) decide how each
 * property is handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using Newtonsoft.Json;

namespace Common.Utilities
{
    /// <summary>
    /// Metodi di confronto tra oggetti e database
    /// </summary>
    public static partial class DataUtils
    {
        /// <summary>
        /// Round-trips through Json.NET: the source is serialized and its JSON members are written
        /// onto the existing target, so the two types only need matching member names, and target
        /// members absent from the JSON keep their values.
        /// </summary>
        public static void CopyComplexObject<TSource, TTarget>(TSource source, TTarget target)
        {
            var serializedSource = JsonConvert.SerializeObject(source, Formatting.Indented);
            JsonConvert.PopulateObject(serializedSource, target);
        }

        /// <summary>
        /// Clona un oggetto trasferendo i dati ad un secondo oggetto che PUO' essere di un tipo diverso
        /// </summary>
        /// <typeparam name="T">Tipo dell'oggetto che deve prendere i valori</typeparam>
        /// <typeparam name="S">Tipo dell'oggetto da clonare</typeparam>
        /// <param name="sourceToClone">Oggetto da clonare</param>
        /// <returns>Oggetto clonato</returns>
        public static T CloneObject<T, S>(S sourceToClone)
        {
            // A null source gives default(T), which is also what the recursive calls below assign
            // for null nested objects.
            if (sourceToClone == null)
                return default(T);

            T newOut = default(T);

            try
            {
                // T needs a public parameterless constructor; without one newOut stays default(T),
                // which for a reference type is null and raises the exception below.
                ConstructorInfo cOut = typeof(T).GetConstructor(new Type[] { });
                if (cOut != null)
                    newOut = (T)cOut.Invoke(null);
                if (newOut == null)
                    throw new Exception("Impossibile ricreare un oggetto di tipo " + typeof(T).FullName);

                // Properties come from the runtime type of the source, not from S.
                PropertyInfo[] cProps = sourceToClone.GetType().GetProperties();
                foreach (PropertyInfo oSourceProp in cProps)
                {
                    // Every source property must exist by name on the destination, otherwise the
                    // whole clone fails.
                    PropertyInfo oDestProp = newOut.GetType().GetProperty(oSourceProp.Name);
                    if (oDestProp == null)
                        throw new Exception("Proprietà (" + oSourceProp.Name + ") trovata su " + typeof(S).FullName + " ma non su " + typeof(T).FullName);

                    object oVal = oSourceProp.GetValue(sourceToClone, null);

                    // Primitives, their nullable forms, string, DateTime, decimal, Guid, enums
                    // and other value types such as structs are assigned as they are.
                    if (CompareUtils.IsSimpleType(oSourceProp.PropertyType) || oSourceProp.PropertyType.IsValueType)
                    {
                        // The value is assigned as it is, so strings and other immutable values
                        // are shared and structs are copied.
                        oDestProp.SetValue(newOut, oVal, null);
                    }
                    else
                    {
                        // Arrays and lists are handled together, and the source and destination
                        // may differ in kind, for example a source array into a destination List.
                        if (CompareUtils.IsIList(oSourceProp.PropertyType) || CompareUtils.IsArray(oSourceProp.PropertyType))
                        {
                            int iLen = 0;
                            Type tEl = null;
                            if (oVal == null)
                            {
                                oDestProp.SetValue(newOut, null, null);
                            }
                            else
                            {
                                // The length is needed up front because a destination array is
                                // allocated at exactly that size.
                                if (CompareUtils.IsArray(oSourceProp.PropertyType))
                                    iLen = (oVal as Array).Length;
                                else
                                    iLen = (oVal as IList).Count;
                                // For an array destination the element type is the array's element
                                // type; for a list destination it is the first generic argument,
                                // e.g. Foo for List<Foo>.
                                if (CompareUtils.IsArray(oDestProp.PropertyType))
                                {
                                    tEl = oDestProp.PropertyType.GetElementType();
                                    oDestProp.SetValue(newOut, Array.CreateInstance(oDestProp.PropertyType.GetElementType(), iLen), null);
                                }
                                else
                                {
                                    // The destination list is created through its parameterless
                                    // constructor and replaces any list the new object already
                                    // had.
                                    cOut = oDestProp.PropertyType.GetConstructor(new Type[] { });
                                    if (cOut != null)
                                        oDestProp.SetValue(newOut, cOut.Invoke(null), null);
                                    tEl = oDestProp.PropertyType.GetGenericArguments()[0];
                                }
                                IEnumerator cEl = null;
                                if (CompareUtils.IsArray(oSourceProp.PropertyType))
                                    cEl = (oVal as Array).GetEnumerator();
                                else
                                    cEl = (oVal as IList).GetEnumerator();

                                // Starts at -1 and is incremented before each SetValue, so the
                                // first element lands at index 0.
                                int iIx = -1;
                                while (cEl.MoveNext())
                                {
                                    MethodInfo mi = null;
                                    // Each element is cloned by calling this same generic method
                                    // through reflection, with the destination and source element
                                    // types. Nested elements therefore follow the same rules
                                    // recursively. Simple and value-type elements are copied as
                                    // they are.
                                    if (CompareUtils.IsArray(oSourceProp.PropertyType))
                                        mi = typeof(DataUtils).GetMethod("CloneObject", BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(new Type[] { tEl, oSourceProp.PropertyType.GetElementType() });
                                    else
                                        mi = typeof(DataUtils).GetMethod("CloneObject", BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(new Type[] { tEl, oSourceProp.PropertyType.GetGenericArguments()[0] });
                                    if (mi == null)
                                        throw new Exception("Errore di ricorsione durante la clonazione dell'oggetto!");
                                    // The choice rests on the destination element type tEl: simple
                                    // or value-type elements are copied as they are, any other
                                    // element goes through CloneObject<tEl, sourceElement>. For
                                    // example, a List<OrderDto> copied into Order[] clones each
                                    // item with CloneObject<Order, OrderDto>.
                                    object oEl = CompareUtils.IsSimpleType(tEl) || tEl.IsValueType ? cEl.Current : mi.Invoke(null, new object[] { cEl.Current });
                                    if (CompareUtils.IsArray(oDestProp.PropertyType))
                                    {
                                        iIx++;
                                        (oDestProp.GetValue(newOut, null) as Array).SetValue(oEl, iIx);
                                    }
                                    else
                                    {
                                        (oDestProp.GetValue(newOut, null) as IList).Add(oEl);
                                    }
                                }
                            }
                        }

                        else if (CompareUtils.IsClass(oSourceProp.PropertyType))
                        {
                            // A nested class is cloned with the destination and source property
                            // types as T and S; a null value comes back as default and is assigned
                            // as null.
                            MethodInfo mi = typeof(DataUtils).GetMethod("CloneObject", BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(new Type[] { oDestProp.PropertyType, oSourceProp.PropertyType });
                            if (mi == null)
                                throw new Exception("Errore di ricorsione durante la clonazione dell'oggetto!");
                            object oVal2 = mi.Invoke(null, new object[] { oVal });
                            oDestProp.SetValue(newOut, oVal2, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return newOut;
        }

        /// <summary>
        /// Set delle properties da un oggetto all'altro se i valori sono diversi.
        /// </summary>
        /// <param name="source">Oggetto sorgente</param>
        /// <param name="destination">Oggetto di destinazione</param>
        public static void PropertiesSet(object source, object destination)
        {
            try
            {
                // Walks the source's runtime properties; destination properties are looked up by
                // name ignoring case and may be non-public.
                for (int i = 0; i < source.GetType().GetProperties().Length; i++)
                {
                    PropertyInfo sourceProp = source.GetType().GetProperties()[i];
                    PropertyInfo destinationProp = destination.GetType().GetProperty(sourceProp.Name, BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic);

                    // Source properties with no counterpart on the destination are skipped without
                    // error.
                    if (sourceProp != null && destinationProp != null)
                    {
                        object sourceValue = sourceProp.GetValue(source, null);
                        object destinationValue = destinationProp.GetValue(destination, null);

                        // Only simple types are copied; lists and nested objects on the
                        // destination are left as they are.
                        if (CompareUtils.IsSimpleType(sourceProp.PropertyType))
                        {
                            if (sourceValue != destinationValue)
                                destinationProp.SetValue(destination, sourceValue, null);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the compile-time types T and U, so properties that exist only on a derived runtime
        /// type are not seen.
        /// </summary>
        public static void CopyPropertiesTo<T, U>(this T source, U dest)
        {
            var sourceProps = typeof(T).GetProperties().Where(prop1 => prop1.CanRead).ToList();
            var destProps = typeof(U).GetProperties().Where(prop2 => prop2.CanWrite).ToList();


            foreach (var destprop in destProps)
            {
                // Each writable destination property takes the value of the readable source
                // property with exactly the same name.
                foreach (var p in sourceProps.Where(p => p.Name == destprop.Name))
                {

                    // A failing assignment, for example a type mismatch, is ignored and that
                    // destination property keeps its value.
                    try { destprop.SetValue(dest, p.GetValue(source, null), null); }
                    catch { }

                }

            }



        }

        /// <summary>
        /// Returns true at the first differing string, int, DateTime or bool property, ignoring the
        /// IsModified, IsNew and IsDeleted flags; a null source value matches none of these types
        /// and is skipped.
        /// </summary>
        public static bool IsModifiedObject(object source, object destination)
        {
            try
            {
                for (int i = 0; i < source.GetType().GetProperties().Length; i++)
                {
                    PropertyInfo sourceProp = source.GetType().GetProperties()[i];
                    // Properties are paired by their position in the two GetProperties arrays, not
                    // by name, so the two objects are expected to have the same property layout.
                    PropertyInfo destinationProp = destination.GetType().GetProperties()[i];

                    object sourceValue = sourceProp.GetValue(source, null);
                    object destinationValue = destinationProp.GetValue(destination, null);

                    // se le proprietà sono dei tipi canonici prendono valore sempre null a meno che non sia una stringa
                    if (sourceValue is string || sourceValue is int || sourceValue is DateTime || sourceValue is bool)
                    {
                        // escludo i campi interni IsModified, IsNew e IsDeleted
                        if (!(sourceProp.Name == "IsModified" || sourceProp.Name == "IsNew" || sourceProp.Name == "IsDeleted"))
                            if (!sourceValue.Equals(destinationValue))
                                return true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        //copy the content of one list to another
        public static void CopyList<TSource, TTarget>(List<TSource> Source, List<TTarget> Target)
        {
            // Target is appended to, not cleared; each item gets a new TTarget (which needs a
            // parameterless constructor) filled by PropertiesSet, so only simple-typed properties
            // are carried over.
            foreach (var item in Source)
            {
                var newItem = Activator.CreateInstance(typeof(TTarget));
                PropertiesSet(item, newItem);
                Target.Add((TTarget)newItem);
            }
        }

        public static void CopyList2<TSource, TTarget>(List<TSource> Source, List<TTarget> Target)
        {
            foreach (var item in Source)
            {
                // Same as CopyList but copies through CopyPropertiesTo, which matches names
                // exactly, ignores assignment errors and copies any readable type, not only simple
                // ones.
                var newItem = (TTarget)Activator.CreateInstance(typeof(TTarget));
                CopyPropertiesTo(item, newItem);
                Target.Add(newItem);
            }
        }

        /// <summary>
        /// Generic method to convert a List<T> to a List<T2> where T2 is not an anonymous type
        /// </summary>
        public static object ToNonAnonymousList<T>(this List<T> list, Type t)
        {
            //define system Type representing List of objects of T type:
            var genericType = typeof(List<>).MakeGenericType(t);

            //create an object instance of defined type:
            var l = Activator.CreateInstance(genericType);

            //get method Add from from the list:
            MethodInfo addMethod = l.GetType().GetMethod("Add");

            //loop through the calling list:
            foreach (T item in list)
            {
                //convert each object and add to the list:
                addMethod.Invoke(l, new object[] { ((IConvertible)item).ToType(t, null) });
            }

            //List<t> now populated and can be returned to the caller:
            return l;
        }

        /// <summary>
        /// Converte un array di oggetti in un Data Table popolato
        /// </summary>
        public static DataTable ConvertToDataTable(object[] array)
        {
            // Defaults to typed columns rather than string columns.
            return ConvertToDataTable(array, false);
        }

        public static DataTable ConvertToDataTable(object[] array, bool allStringCols)
        {
            // Columns come from the array's declared element type, not from each item's runtime
            // type; an array declared as object[] yields no columns because object has no public
            // properties.
            PropertyInfo[] properties = array.GetType().GetElementType().GetProperties();

            DataTable dt = CreateDataTable(properties, allStringCols);

            if (array.Length != 0)
            {
                foreach (object o in array)
                {
                    // allStringCols must match how CreateDataTable built the columns: string
                    // columns take ToString values, typed columns take raw values.
                    if (!allStringCols)
                        FillData(properties, dt, o);
                    else
                        FillDataString(properties, dt, o);
                }
            }

            return dt;
        }

        public static List<T> ConvertDataTableToCollection<T>(this DataTable dt)
        {
            List<T> list = new List<T>();

            Type type = typeof(T);

            PropertyInfo[] properties = type.GetProperties();

            // The column list is built once and searched for every property of every row.
            List<DataColumn> lstCol = dt.Columns.Cast<DataColumn>().ToList();

            foreach (DataRow row in dt.Rows)
            {

                T item = (T)Activator.CreateInstance(type);

                foreach (PropertyInfo pc in properties)
                {
                    try
                    {
                        // A property is filled only when a column with exactly its name exists;
                        // other properties keep their default values.
                        DataColumn col = lstCol.Find(c => c.ColumnName == pc.Name);
                        // Assignment errors are ignored, so a DBNull cell going into an int
                        // property leaves it at 0.
                        if (col != null)
                            pc.SetValue(item, row[pc.Name], null);
                    }
                    catch
                    {

                    }
                }
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Crea un Data Table a partire da un array di oggetti
        /// </summary>
        public static DataTable CreateDataTable(PropertyInfo[] properties)
        {
            return CreateDataTable(properties, false);
        }

        public static DataTable CreateDataTable(PropertyInfo[] properties, bool allStringCols)
        {
            // New table.
            DataTable table = new DataTable();

            // Add Columns
            DataColumn column = null;
            foreach (PropertyInfo pi in properties)
            {
                column = new DataColumn();
                column.ColumnName = pi.Name;

                if (!allStringCols)
                {
                    // Nullable properties get their underlying type as the column type, e.g. int?
                    // becomes an int column; missing values are then stored as DBNull by FillData.
                    if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        column.DataType = pi.PropertyType.GetGenericArguments()[0];
                    else
                        column.DataType = pi.PropertyType;
                }
                else
                    column.DataType = typeof(string);

                table.Columns.Add(column);
            }

            return table;
        }

        public static T DataRowToCustomObject<T>(DataRow row)
        {
            T Object = default(T);
            // A null row returns default(T) without creating an object.
            if (row != null)
            {
                Object = Activator.CreateInstance<T>();
                PropertyInfo oProp;
                object oVal;
                foreach (DataColumn col in row.Table.Columns)
                {
                    // Every column needs a public property on T with the same name and a
                    // compatible type, otherwise the failure propagates to the caller.
                    oProp = Object.GetType().GetProperty(col.ColumnName);
                    try
                    {
                        oVal = row[col.ColumnName];
                        // DBNull cells are passed to the setter as they are.
                        oProp.SetValue(Object, oVal, null);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            return Object;
        }
        /// <summary>
        /// Riempe di dati il data table
        /// </summary>
        public static void FillData(PropertyInfo[] properties, DataTable dt, object o)
        {
            DataRow row = dt.NewRow();

            foreach (PropertyInfo pi in properties)
            {
                // Null property values are stored as DBNull.Value, the null marker a DataRow uses.
                if (pi.GetValue(o, null) == null)
                    row[pi.Name] = DBNull.Value;
                else
                    row[pi.Name] = pi.GetValue(o, null);
            }
            dt.Rows.Add(row);
        }

        public static void FillDataString(PropertyInfo[] properties, DataTable dt, object o)
        {
            DataRow row = dt.NewRow();

            foreach (PropertyInfo pi in properties)
            {
                // Non-null values are stored as their ToString text, matching the string columns
                // made with allStringCols.
                if (pi.GetValue(o, null) == null)
                    row[pi.Name] = DBNull.Value;
                else
                    row[pi.Name] = pi.GetValue(o, null).ToString();
            }
            dt.Rows.Add(row);
        }

        public static Dictionary<string, object> DictionaryProps_Values_FromType(object atype)
        {
            // A null object gives an empty dictionary rather than null.
            if (atype == null) return new Dictionary<string, object>();
            Type t = atype.GetType();
            PropertyInfo[] oPropertyInfo = t.GetProperties();
            Dictionary<string, object> oDict = new Dictionary<string, object>();

            foreach (PropertyInfo pi in oPropertyInfo)
            {
                object oVal = pi.GetValue(atype, new object[] { });
                // Keys are property names of the runtime type, and values are stored as read,
                // including nulls.
                oDict.Add(pi.Name, oVal);
            }

            return oDict;
        }

    }
}
