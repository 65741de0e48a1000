using System;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// List of ErrorCode
    /// errorcode type: <see cref="System.Int32"/>
    /// </summary>
    public enum ErrorCode
    {
        OK = 0,                                 //意外状况返回
        //cyviRixlSentry需求的错误代码，都以负数表示
        SQL_EXCEPTION = -1,                     //服务器SQL错误返回码
        NETWORK_RECONNECTED = -2,               //网络重连成功
        NETWORK_RECONNECT_FAILED = -3,          //网络重连失败
        DATABASE_OBJECT_NOT_EXIST = -4,         //数据对象不存在
        FILE_NOT_FOUND_EXCEPTION = -5,          //IO文件找不到错误
        IO_EXCEPTION = -6,                      //IO异常
        TIMEOUT_EXCEPTION = -7,                 //SQL数据库延时异常
        NO_SUCH_OBJECT_EXCEPTION = -8,          //没有这个对象异常
        NETWORK_EXCEPTION = -9,                 //网络异常
        CONNECTION_POOL_FULL_EXCEPTION = -10,   //连接池满异常
        CANNOT_CONNECT_TO_DB = -11,             //不能连接数据库
        OTHER_EXCEPTION = -13,                  //其它不知道的错误
        DIRECTORY_NOT_FOUND_EXCEPTION = -14,    //Directory/Folder not found
        CYVIRIX_SERVICE_NOT_RUNNING = -15,      //HL7 Service not running
        CONFIGURATION_ERROR = -16,              //HL7 Service configuration error
        RETRYABLE_SQLEXCEPTION = -17,           // A SQL Exception that we will retry X number of times then finally  throw a SqlException with an appropriated error message. 
    }

}
