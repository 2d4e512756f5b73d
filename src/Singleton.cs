/*
 * Instance creates the shared T on first access, checking _instance outside a lock on syslock and
 * again inside it.
 */
using System.Runtime.CompilerServices;

namespace ProtoCSStruct
{
  public abstract class Singleton<T> where T : class, new()
  {
    #region 属性公共方法

    public static T Instance
    {
      get
      {
        if (_instance is null)
        {
          lock (syslock)
          {
            // The inner check skips creation when another thread set _instance while this one
            // waited for the lock.
            if (_instance is null)
            {
              _instance = new T();
            }
          }
        }

        return _instance;
      }
    }

    #endregion

    #region 私有变量

    private static T _instance;
    private static readonly object syslock = new object();

    #endregion

    #region 构造函数

    protected Singleton()
    {
    }

    #endregion
  }
}
