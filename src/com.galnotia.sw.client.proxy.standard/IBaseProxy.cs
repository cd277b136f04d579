/*
 * Declares an asynchronous contract for reading and changing stored entities of one type T derived
 * from BaseClass, where every call takes a session identifier as its first argument. Most queries
 * and removals come in pairs: one overload takes the model's own Expression type and the other
 * takes a LINQ predicate over T.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using com.galnotia.sw.model;
using com.galnotia.sw.model.core.data;

using Expression = com.galnotia.sw.model.core.data.Expression;

namespace com.galnotia.sw.client.proxy.standard
{
    /// <summary>
    /// The new() constraint means T must have a public parameterless constructor.
    /// </summary>
    public interface IBaseProxy<T> where T : BaseClass, new()
    {
        Task<T> GetByIdAsync(Guid SessionId, Guid Id);

        Task<IList<T>> GetAllAsync(Guid SessionId);

        /// <summary>
        /// Plain Expression here is the model's data type, because the using alias shadows
        /// System.Linq.Expressions.Expression; Expression&lt;Func&lt;T, bool&gt;&gt; still resolves
        /// to the LINQ type.
        /// </summary>
        Task<IList<T>> GetAsync(Guid SessionId, Expression Expression);

        /// <summary>
        /// Only this predicate overload takes Page and PageSize; the model-expression overload of
        /// GetAsync has no paging parameters.
        /// </summary>
        Task<IList<T>> GetAsync(Guid SessionId, Expression<Func<T, bool>> Expression, Int32 Page, Int32 PageSize);

        Task<T> GetOneAsync(Guid SessionId, Expression Expression);

        Task<T> GetOneAsync(Guid SessionId, Expression<Func<T, bool>> Expression);

        Task<Object> GetQueryAsync(Guid SessionId, Expression Expression);

        Task<Object> GetQueryAsync(Guid SessionId, Expression<Func<T, bool>> Expression);

        Task<Boolean> AddAsync(Guid SessionId, T Entity);

        Task<Boolean> AddRangeAsync(Guid SessionId, IEnumerable<T> Entitys);

        Task<Boolean> RemoveAsync(Guid SessionId, Expression Expression);

        Task<Boolean> RemoveAsync(Guid SessionId, Expression<Func<T, bool>> Expression);

        Task<Boolean> RemoveByIdAsync(Guid SessionId, Guid Id);

        Task<Boolean> RemoveRangeAsync(Guid SessionId, IEnumerable<T> Entitys);

        Task<Boolean> RemoveAllAsync(Guid SessionId);

        Task<Boolean> UpdateAsync(Guid SessionId, T Entity);

        Task<Boolean> UpdateRangeAsync(Guid SessionId, IEnumerable<T> Entitys);
    }
}
