namespace Dalrotix.Common.Utilities;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// High-performance property accessor utilities that avoid repeated reflection calls.
/// Pre-compiles getter delegates once and reuses them for multiple invocations.
/// </summary>
public static class FastReflection
{
    /// <summary>
    /// Cache for compiled property getters keyed by type + property name.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Func<object, object?>> PropertyGetterCache = new();

    /// <summary>
    /// Cache for all property getters per type.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, IReadOnlyDictionary<string, Func<object, object?>>> TypeGettersCache = new();

    /// <summary>
    /// Generic typed property getter cache for compile-time type safety.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Delegate> TypedPropertyGetterCache = new();

    /// <summary>
    /// Gets a cached or newly created property getter for the specified property.
    /// </summary>
    /// <param name="obj">The object instance.</param>
    /// <param name="property">The property to get.</param>
    /// <returns>The property value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static object? GetPropertyValue(object? obj, PropertyInfo property)
    {
        if (obj is null)
        {
            return null;
        }

        ArgumentNullException.ThrowIfNull(property);
        return GetOrCreateGetter(property)(obj);
    }

    /// <summary>
    /// Gets a cached property value by name.
    /// </summary>
    /// <param name="obj">The object instance.</param>
    /// <param name="propertyName">The property name.</param>
    /// <returns>The property value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static object? GetPropertyValue(object? obj, string propertyName)
    {
        if (obj is null)
        {
            return null;
        }

        ArgumentException.ThrowIfNullOrEmpty(propertyName);
        var property = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        return property is null ? null : GetPropertyValue(obj, property);
    }

    /// <summary>
    /// Gets a typed property value with compile-time type safety.
    /// </summary>
    /// <typeparam name="TSource">The source object type.</typeparam>
    /// <param name="obj">The object instance.</param>
    /// <param name="property">The property to get.</param>
    /// <returns>The property value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static object? GetPropertyValue<TSource>(TSource? obj, PropertyInfo property)
        where TSource : class
    {
        if (obj is null)
        {
            return null;
        }

        ArgumentNullException.ThrowIfNull(property);
        return GetOrCreateTypedGetter<TSource>(property)(obj);
    }

    /// <summary>
    /// Gets a typed property value by name with compile-time type safety.
    /// </summary>
    /// <typeparam name="TSource">The source object type.</typeparam>
    /// <param name="obj">The object instance.</param>
    /// <param name="propertyName">The property name.</param>
    /// <returns>The property value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static object? GetPropertyValue<TSource>(TSource? obj, string propertyName)
        where TSource : class
    {
        if (obj is null)
        {
            return null;
        }

        ArgumentException.ThrowIfNullOrEmpty(propertyName);
        var property = typeof(TSource).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        return property is null ? null : GetPropertyValue(obj, property);
    }

    /// <summary>
    /// Generates all property getters for a type as a dictionary for efficient bulk access.
    /// </summary>
    /// <typeparam name="T">The type to generate getters for.</typeparam>
    /// <returns>Dictionary mapping property names to getter functions.</returns>
    public static IReadOnlyDictionary<string, Func<object, object?>> GetAllPropertyGetters<T>()
    {
        return GetAllPropertyGetters(typeof(T));
    }

    /// <summary>
    /// Generates all property getters for a type as a dictionary for efficient bulk access.
    /// </summary>
    /// <param name="type">The type to generate getters for.</param>
    /// <returns>Dictionary mapping property names to getter functions.</returns>
    public static IReadOnlyDictionary<string, Func<object, object?>> GetAllPropertyGetters(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        return TypeGettersCache.GetOrAdd(type, static t =>
        {
            var properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var dict = new Dictionary<string, Func<object, object?>>(properties.Length, StringComparer.Ordinal);
            
            foreach (var property in properties)
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    dict[property.Name] = CreateGetter(property);
                }
            }
            
            return dict;
        });
    }

    /// <summary>
    /// Creates pre-compiled getter delegates for multiple properties at once.
    /// This is more efficient than GetPropertyValue when accessing the same properties repeatedly.
    /// </summary>
    /// <param name="properties">Array of properties to create getters for.</param>
    /// <returns>Array of getter delegates parallel to input array.</returns>
    public static Func<object, object?>[] GetPropertyGetters(PropertyInfo[] properties)
    {
        ArgumentNullException.ThrowIfNull(properties);
        
        var getters = new Func<object, object?>[properties.Length];
        for (var i = 0; i < properties.Length; i++)
        {
            getters[i] = GetOrCreateGetter(properties[i]);
        }
        return getters;
    }

    /// <summary>
    /// Creates an array of PropertyAccessor instances for bulk property access.
    /// Each accessor holds both the PropertyInfo and its compiled getter.
    /// </summary>
    /// <param name="properties">Array of properties to create accessors for.</param>
    /// <returns>Array of PropertyAccessor instances.</returns>
    public static PropertyAccessor[] CreatePropertyAccessors(PropertyInfo[] properties)
    {
        ArgumentNullException.ThrowIfNull(properties);
        
        var accessors = new PropertyAccessor[properties.Length];
        for (var i = 0; i < properties.Length; i++)
        {
            var property = properties[i];
            accessors[i] = new PropertyAccessor(property, GetOrCreateGetter(property));
        }
        return accessors;
    }

    /// <summary>
    /// Gets or creates a cached getter for the specified property.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Func<object, object?> GetOrCreateGetter(PropertyInfo property)
    {
        var cacheKey = GetCacheKey(property.DeclaringType!, property.Name);
        return PropertyGetterCache.GetOrAdd(cacheKey, static (_, p) => CreateGetter(p), property);
    }

    /// <summary>
    /// Gets or creates a cached typed getter for the specified property.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Func<TSource, object?> GetOrCreateTypedGetter<TSource>(PropertyInfo property)
        where TSource : class
    {
        var cacheKey = GetCacheKey(typeof(TSource), property.Name);
        return (Func<TSource, object?>)TypedPropertyGetterCache.GetOrAdd(
            cacheKey, 
            static (_, p) => CreateTypedGetter<TSource>(p),
            property);
    }

    /// <summary>
    /// Creates a getter delegate for the specified property using expression trees.
    /// </summary>
    private static Func<object, object?> CreateGetter(PropertyInfo property)
    {
        var declaringType = property.DeclaringType!;
        var instanceParameter = Expression.Parameter(typeof(object), "instance");
        var propertyAccess = Expression.Property(
            Expression.Convert(instanceParameter, declaringType),
            property);
        var convert = Expression.Convert(propertyAccess, typeof(object));
        
        return Expression.Lambda<Func<object, object?>>(convert, instanceParameter).Compile();
    }

    /// <summary>
    /// Creates a typed getter delegate for compile-time type safety.
    /// </summary>
    private static Func<TSource, object?> CreateTypedGetter<TSource>(PropertyInfo property)
        where TSource : class
    {
        var instanceParameter = Expression.Parameter(typeof(TSource), "instance");
        var propertyAccess = Expression.Property(instanceParameter, property);
        var convert = Expression.Convert(propertyAccess, typeof(object));
        
        return Expression.Lambda<Func<TSource, object?>>(convert, instanceParameter).Compile();
    }

    /// <summary>
    /// Creates a cache key for property getters.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string GetCacheKey(Type type, string propertyName)
    {
        var typeName = type.FullName ?? type.Name;
        return string.Create(typeName.Length + 1 + propertyName.Length, (typeName, propertyName), static (span, state) =>
        {
            state.typeName.AsSpan().CopyTo(span);
            span[state.typeName.Length] = '.';
            state.propertyName.AsSpan().CopyTo(span[(state.typeName.Length + 1)..]);
        });
    }

    /// <summary>
    /// Clears all cached getters.
    /// </summary>
    public static void ClearCache()
    {
        PropertyGetterCache.Clear();
        TypeGettersCache.Clear();
        TypedPropertyGetterCache.Clear();
    }

    /// <summary>
    /// Pre-warms the cache for a given type by computing all property getters.
    /// </summary>
    public static void WarmupCache<T>()
    {
        _ = GetAllPropertyGetters<T>();
    }
}

/// <summary>
/// Represents a property accessor with its associated getter function.
/// </summary>
public readonly record struct PropertyAccessor(
    PropertyInfo Property,
    Func<object, object?> GetValue);
