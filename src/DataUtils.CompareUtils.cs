using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace Common.Utilities
{
    public static partial class DataUtils
    {
        /// <summary>
        /// Type checks, cloning and change detection for trees of BaseModel objects.
        /// </summary>
        public static class CompareUtils
        {
            #region Metodi di Verifica

            /// <summary>
            /// Verifica il tipo di property passato
            /// </summary>
            /// <param name="t">Tipo della variabile da verificare</param>
            /// <returns>True se il tipo è un array</returns>
            internal static bool IsArray(Type t)
            {
                return t.IsArray;
            }
            /// <summary>
            /// Verifica il tipo di property passato
            /// </summary>
            /// <param name="t">Tipo della variabile da verificare</param>
            /// <returns>True se il tipo è semplice (nullable o no, stringa, data, valuta, guid o enum)</returns>
            internal static bool IsSimpleType(Type t)
            {
                //Nullable
                if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    // A Nullable<T> is judged by its T, so int? counts as simple just like int.
                    t = Nullable.GetUnderlyingType(t);
                }

                // Enums are matched here. TimeSpan and other structs are not, and the callers do
                // not treat them as lists either.
                return ((t.IsPrimitive) || (t.IsEnum) || (t == typeof(DateTime)) || (t == typeof(decimal)) || (t == typeof(string)) || (t == typeof(Guid)));
            }

            /// <summary>
            /// Verifica il tipo di property passato
            /// </summary>
            /// <param name="t">Tipo della variabile da verificare</param>
            /// <returns>True se la variabile è una lista</returns>
            internal static bool IsIList(Type t)
            {
                // Matched by interface name, ignoring case. Arrays implement IList, so they pass
                // this check as well.
                return (t.GetInterface("System.Collections.IList", true) != null);
            }

            /// <summary>
            /// Verifica il tipo di property passato
            /// </summary>
            /// <param name="t">Tipo della variabile da verificare</param>
            /// <returns>True se il tipo è una classe</returns>
            internal static bool IsClass(Type t)
            {
                // String is a class too, but callers test IsSimpleType first, so strings never
                // reach class handling.
                return (t.IsClass);
            }

            /// <summary>
            /// Converte una lista in una lista specializzata inserendo i valori contenuti
            /// </summary>
            /// <param name="OrigList">Lista contente i valori</param>
            public static List<BaseModel> GetList(object OrigList)
            {
                // A null input returns null, not an empty list. A non-list argument or a
                // non-BaseModel element makes the casts throw.
                try
                {
                    List<BaseModel> lstObj = null;

                    IList cList = (IList)OrigList;
                    if (cList != null)
                    {
                        lstObj = new List<BaseModel>();
                        foreach (BaseModel elem in cList)
                            lstObj.Add(elem);
                    }
                    return lstObj;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            #endregion

            #region Mediatori Costruzione Oggetto

            /// <summary>
            /// Clona un oggetto restituendo un nuovo oggetto (il metodo si occupa di ricostruire anche le eventuali liste o oggetti contenuti)
            /// </summary>
            /// <param name="sourceToClone">Oggetto da clonare</param>
            /// <param name="DoClearState">Gestisce lo stato dell'oggetto (IsNew, IsModified, IsDeleted) ricorsivamente per tutti gli elementi</param>
            /// <returns>Oggetto Clonato</returns>
            public static BaseModel CloneBaseObject(BaseModel sourceToClone, bool DoClearState)
            {
                #region Var
                // A deep clone of the same runtime type. That type, and each nested object's type,
                // needs a parameterless constructor.
                if (sourceToClone == null)
                    return null;

                BaseModel newOut = null;
                BaseModel baseObj;
                #endregion
                try
                {
                    //Creazione oggetto di destinazione
                    ConstructorInfo cOut = sourceToClone.GetType().GetConstructor(new Type[] { });
                    if (cOut != null)
                        newOut = (BaseModel)cOut.Invoke(null);
                    if (newOut == null)
                        throw new Exception("Impossibile ricreare un oggetto di tipo " + sourceToClone.GetType().Name);

                    //Costruisco l'oggetto
                    PropertyInfo[] cProps = sourceToClone.GetType().GetProperties();
                    object oVal;
                    // Properties are read and written on the same type. List elements and
                    // class-typed values must be BaseModel instances.
                    foreach (PropertyInfo oSourceProp in cProps)
                    {
                        oVal = oSourceProp.GetValue(sourceToClone, null);
                        //Se è una property semplice o una struct:
                        if (IsSimpleType(oSourceProp.GetGetMethod().ReturnType) || oSourceProp.GetGetMethod().ReturnType.IsValueType)
                            oSourceProp.SetValue(newOut, oVal, null);
                            //è una lista?
                        else if (IsIList(oSourceProp.GetGetMethod().ReturnType))
                        {
                            IList lstOut;
                            if (oVal == null)
                            {
                                oSourceProp.SetValue(newOut, null, null);
                            }
                            else
                            {
                                //Setto la lista
                                cOut = oVal.GetType().GetConstructor(new Type[] { });
                                // The new list has the runtime type of the source list and is
                                // filled with clones of its elements.
                                if (cOut != null)
                                    oSourceProp.SetValue(newOut, cOut.Invoke(null), null);
                                lstOut = (IList)oSourceProp.GetValue(newOut, null);
                                foreach (BaseModel elem in (oVal as IList))
                                {
                                    baseObj = CloneBaseObject(elem, DoClearState);
                                    // With DoClearState, ClearState is applied to every clone at
                                    // every level of the tree.
                                    if (DoClearState) //ci occupiamo noi di resettare lo stato di ogni oggetto
                                        baseObj.ClearState();
                                    lstOut.Add(baseObj);
                                }
                            }
                        }
                        //non è una property semplice e non è una lista? puo' essere un oggetto???
                        else if (IsClass(oSourceProp.GetGetMethod().ReturnType))
                        {
                            // A null nested object stays null, and the state is cleared only on an
                            // actual clone.
                            baseObj = CloneBaseObject((BaseModel)oVal, DoClearState);
                            if (DoClearState && baseObj != null)
                                baseObj.ClearState();
                            oSourceProp.SetValue(newOut, baseObj, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // The root is cleared last, after all its children are attached.
                if (DoClearState) //devo resettare anche me
                    newOut.ClearState();

                return newOut;
            }
            #endregion
            #region Comparazione

            /// <summary>
            /// Effettua la verifica di modifica tra due oggetti e restituisce il clone dell'oggetto da modificare
            /// </summary>
            /// <param name="MainObj">Oggetto "Principale"</param>
            /// <param name="CompareObj">Oggetto del database da comparare</param>
            /// <param name="PropagaModifica">true se il padre deve essere considerato modificato per ogni figlio</param>
            /// <returns>Il clone dell'oggetto su cui tutte le modifiche saranno riportate</returns>
            public static BaseModel GetChanges(BaseModel MainObj, BaseModel CompareObj, bool PropagaModifica)
            {
                // A null on either side gives null, not a clone.
                if (MainObj == null || CompareObj == null)
                    return null;

                BaseModel CloneObj = null;
                try
                {
                    //Crea il clone dell'mainObj da restituire piu' tardi
                    CloneObj = CloneBaseObject(MainObj, true);

                    // The comparison writes flags into the clone and prunes it: unchanged children
                    // are removed, and stored children missing from the edit are added with
                    // IsDeleted.
                    EsitoComparazione compare = CompareObjects(MainObj, CompareObj, CloneObj, PropagaModifica);
                    // The root is flagged modified when one of its own simple properties differs
                    // or a nested object is removed, or when a descendant differs and
                    // PropagaModifica is true. For example, with PropagaModifica false and only a
                    // child changed, just the child carries IsModified.
                    if ((compare == EsitoComparazione.FiglioDiverso && PropagaModifica == true) || compare == EsitoComparazione.Diverso)
                        CloneObj.IsModified = true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return CloneObj;
            }

            /// <summary>
            /// Uguale means no difference. Diverso means an own simple property differs or a
            /// nested object is removed.
            /// FiglioDiverso means only descendants differ. Nuovo means there is no stored
            /// counterpart.
            /// </summary>
            private enum EsitoComparazione
            {
                Uguale,
                Diverso,
                FiglioDiverso,
                Nuovo,
            }

            /// <summary>
            /// obj1 is the edited object, obj2 its stored counterpart (may be null), and clone
            /// receives the flags and the pruning. Properties of obj1's runtime type are read on
            /// all three, so they must share that type.
            /// </summary>
            private static EsitoComparazione CompareObjects(BaseModel obj1, BaseModel obj2, BaseModel clone, bool PropagaModifica)
            {
                try
                {
                    PropertyInfo[] p = obj1.GetType().GetProperties();
                    EsitoComparazione es = EsitoComparazione.Uguale;
                    bool ChildsModified = false;
                    // DebugString on the clone is written only while a debugger is attached.
                    PropertyInfo debug = clone.GetType().GetProperty("DebugString");
                    string dString = "";
                    //Foreach + debug visibility
                    foreach (var prop1 in p)
                    {
                        //escludo i campi interni IsModified, IsNew e IsDeleted e la property debug
                        if (prop1.Name == "IsNew" || prop1.Name == "IsDeleted" || prop1.Name == "IsModified" || prop1.Name == "DebugString")
                            continue;
                        //Setto valore di default per properties semplici stringa nullo
                        string val1 = "Null";
                        string val2 = "Null";
                        object propVal1 = prop1.GetValue(obj1, null);
                        object propVal2 = null;
                        if (obj2 != null)
                            propVal2 = prop1.GetValue(obj2, null);
                        else
                        {
                            // With no stored counterpart, the result stays Nuovo and simple
                            // properties are not compared.
                            es = EsitoComparazione.Nuovo; //significa che dal database non c'e' il corrispondente
                        }
                        var propValC = prop1.GetValue(clone, null);

                        // When the clone has nothing for a value present on the original, there is
                        // nothing to mark, so the property is skipped.
                        if (propVal1 != null && propValC == null)
                        {
                            continue;
                        }

                        //Se la proprietà è semplice, la valuto
                        if (IsSimpleType(prop1.GetGetMethod().ReturnType))
                        {
                            if (es == EsitoComparazione.Nuovo) //se non c'e' un corrispondente non e' neanche detto che una proprietà debba avere un valore
                                continue;
                            if (propVal1 != null)
                                val1 = propVal1.ToString();
                            if (propVal2 != null)
                                val2 = propVal2.ToString();
                            if ((propVal1 == null && propVal2 != null) || (propVal1 != null && propVal2 == null))
                            {
                                es = EsitoComparazione.Diverso;
                                if (System.Diagnostics.Debugger.IsAttached && debug != null)
                                    dString = dString + prop1.Name + ": \"" + val1 + "\" <> \"" + val2 + "\"\n";
                            }
                            else
                            {
                                //se sono entrambi null non ha senso paragonarli, salta al prossimo ciclo
                                if (propVal1 == null && propVal2 == null)
                                    continue;
                                // Non-null values of one property share a type and are compared
                                // with CompareTo, not as text. For example, 1.0m and 1.00m compare
                                // equal even though their strings differ.
                                var comparable = propVal1 as IComparable;
                                if (comparable.CompareTo(propVal2) != 0)
                                {
                                    if (System.Diagnostics.Debugger.IsAttached && debug != null)
                                        dString = dString + prop1.Name + ": \"" + val1 + "\" <> \"" + val2 + "\"\n";
                                    es = EsitoComparazione.Diverso;
                                }
                            }
                        }
                        //Se la proprietà è un container di oggetti, la valuto
                        else if (IsIList(prop1.GetGetMethod().ReturnType))
                        {
                            List<BaseModel> lstObj1 = GetList(propVal1); //obj1
                            List<BaseModel> lstObj2 = GetList(propVal2); //obj2
                            List<BaseModel> lstClone = GetList(propValC); //clone
                            // When the stored side has no children, every child in the clone is
                            // marked new.
                            if (propVal2 == null || lstObj2.Count == 0) //se il padre è nuovo, segno tutti come nuovi
                            {
                                if (lstClone != null)
                                {
                                    foreach (var child in lstClone)
                                    {
                                        child.IsNew = true;
                                        ChildsModified = true;
                                    }
                                }

                            }
                            else //il padre non è nuovo e non è vuoto
                            {
                                // Stored children whose Id is absent among the edited children
                                // count as deleted. For example, stored Ids {1,2,3} against edited
                                // {1,3,4} deletes 2.
                                var DeletedChildren = lstObj2.Where(findDelOld => lstObj1 == null || !lstObj1.Select(findDelNew => findDelNew.Id).Contains(findDelOld.Id));
                                if (DeletedChildren.Count() > 0 && lstObj1 == null)
                                {
                                    ConstructorInfo cOut = propVal2.GetType().GetConstructor(new Type[] { });
                                    if (cOut != null)
                                        prop1.SetValue(clone, cOut.Invoke(null), null);
                                    propValC = prop1.GetValue(clone, null);
                                    lstClone = GetList(propValC);
                                }
                                foreach (BaseModel deletedChild in DeletedChildren)
                                {
                                    BaseModel newObj = null;
                                    // A deleted entry is rebuilt as a fresh instance with only
                                    // simple properties copied from the stored child. Its state is
                                    // cleared before IsDeleted is set, so it carries only that
                                    // flag.
                                    ConstructorInfo cOut = deletedChild.GetType().GetConstructor(new Type[] { });
                                    if (cOut != null)
                                        newObj = (BaseModel)cOut.Invoke(null);
                                    PropertiesSet(deletedChild, newObj);
                                    newObj.ClearState();
                                    newObj.IsDeleted = true;
                                    lstClone.Add(newObj);
                                    ChildsModified = true;
                                }
                                //Le ciclo solo che ora se sono uguali le vado a eliminare alla fine
                                ArrayList Delete = new ArrayList();
                                foreach (var cloneChild in lstClone)
                                {
                                    if (cloneChild.IsDeleted)
                                        continue;
                                    bool found = false;
                                    foreach (BaseModel storedChild in lstObj2)
                                        if (cloneChild.Id == storedChild.Id)
                                        {
                                            found = true;
                                            // The child is passed as both the edited object and
                                            // the clone, so its subtree's flags and pruning land
                                            // on the clone child in place. A child whose
                                            // differences lie only deeper (FiglioDiverso) is kept
                                            // and counted, and flagged only with PropagaModifica.
                                            EsitoComparazione es2 = CompareObjects(cloneChild, storedChild, cloneChild, PropagaModifica);
                                            if (es2 == EsitoComparazione.Diverso || es2 == EsitoComparazione.FiglioDiverso)
                                            {
                                                cloneChild.IsModified = es2 == EsitoComparazione.Diverso || PropagaModifica;
                                                ChildsModified = true;
                                            }
                                            else if (es2 == EsitoComparazione.Uguale)
                                                Delete.Add(cloneChild);
                                            break;
                                        }
                                    //else non c'e': è Nuova

                                    if (found == false)
                                    {
                                        // An Id with no stored match is new. In the example above,
                                        // Id 4 is new.
                                        cloneChild.IsNew = true;
                                        ChildsModified = true;
                                    }

                                }

                                // Unchanged children are removed only after the loop, because
                                // removing from lstClone while enumerating it would throw.
                                if (Delete.Count > 0)
                                {
                                    foreach (var deleteObj in Delete)
                                    {
                                        lstClone.Remove((BaseModel)deleteObj);
                                    }
                                }
                                //copia i valori da cloneList a clone
                                if (lstClone.Count == 0) //se non ci sono oggetti è tutto uguale!
                                    prop1.SetValue(clone, null, null);
                                else
                                {
                                    ((IList)propValC).Clear();
                                    // lstClone is a separate list, so the result is written back
                                    // by clearing the clone's own list and refilling it. An empty
                                    // result sets the property to null instead.
                                    foreach (var elem in lstClone)
                                    {
                                        ((IList)propValC).Add(elem);
                                    }
                                }
                            }
                        }
                        //Se la proprietà è un oggetto, lo valuto
                        else if (propVal1 != null && IsClass(propVal1.GetType()))
                        {
                            // A nested object is compared recursively. A null stored value yields
                            // Nuovo, and an unchanged nested object is set to null on the clone,
                            // so only changed parts remain.
                            var compOggetto = CompareObjects((BaseModel)propVal1, (BaseModel)propVal2, ((BaseModel)prop1.GetValue(clone, null)), PropagaModifica);
                            if (compOggetto == EsitoComparazione.Diverso)
                            {
                                ((BaseModel)prop1.GetValue(clone, null)).IsModified = true;
                                ChildsModified = true;
                            }
                            else if (compOggetto == EsitoComparazione.Nuovo)
                            {
                                ((BaseModel)prop1.GetValue(clone, null)).IsNew = true;
                                ChildsModified = true;
                            }
                            else if (compOggetto == EsitoComparazione.Uguale)
                                prop1.SetValue(clone, null, null);
                            else if (compOggetto == EsitoComparazione.FiglioDiverso)
                            {
                                ((BaseModel)prop1.GetValue(clone, null)).IsModified = PropagaModifica;
                                ChildsModified = true;
                            }
                        }
                        //Un oggetto tolto dall'edit cambia il padre stesso
                        else if (propVal1 == null && propVal2 != null)
                            es = EsitoComparazione.Diverso;
                    }
                    // Text is collected only with a debugger attached, so DebugString is otherwise
                    // left as it is.
                    if (dString != "")
                        debug.SetValue(clone, dString, null);

                    // An own difference outranks the descendants. Diverso and Nuovo are kept, and
                    // FiglioDiverso is returned only when the object's own properties are equal.
                    if (es == EsitoComparazione.Uguale && ChildsModified == true)
                        es = EsitoComparazione.FiglioDiverso;

                    return es;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            #endregion
        }
    }
}
