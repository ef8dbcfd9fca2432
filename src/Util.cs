using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public static class Util
{
    /// <summary>
    /// ## 클래스를 XML로 변환하여 파일로 출력
    /// </summary>
    /// <param name="obj">직렬화할 클래스 인스턴스</param>
    /// <param name="fileName">기록할 파일이름</param>
    public static void SerializeObject(object obj, string fileName)
    {
        using(FileStream fstream = File.Open(fileName, FileMode.Create) )
        using(StreamWriter sw = new StreamWriter(fstream, Encoding.UTF8) )
        {
            try
            {
                XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
                xmlns.Add(string.Empty, string.Empty);//xml 네임스페이스를 제거

                XmlSerializer ser = new XmlSerializer(obj.GetType());
                ser.Serialize(sw, obj , xmlns);
            }
            catch(Exception err)
            {
                Debug.LogError(err.ToString());
                throw;
            }
            finally
            {
                // The explicit Close calls duplicate the using disposal; a second close on these
                // streams does nothing.
                sw.Close();
                fstream.Close();
            }
        }
    }

    /// <summary>
    /// ## 주어진 데이터를 직렬화해서 해당 형태로 변환합니다.
    /// </summary>
    /// <typeparam name="T">직렬화 후 변환될 형태</typeparam>
    /// <param name="data">직렬화할 원본 데이터</param>
    /// <returns>직렬화된 데이터</returns>
    public static T DeserializeObjectByString<T>(string data)
    {
        //xml파싱은 Reader로 열자. (File은 열지 않아도 된다)
        StringReader sr = new StringReader(data);
        XmlReader xmlRead = XmlReader.Create(sr);
        try
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            return (T)ser.Deserialize(xmlRead);
        }
        catch(Exception err)
        {
            Debug.LogError(err.ToString());
        }

        return default(T);
    }

    /// <summary>
    /// ## 주어진 파일을 읽어들여 직렬화해서 해당 형태로 변환합니다.
    /// </summary>
    /// <typeparam name="T">직렬화 후 변환될 형태</typeparam>
    /// <param name="fileName">직렬화할 원본 데이터가 있는 파일</param>
    /// <returns>직렬화된 데이터</returns>
    public static T DeserializeObjectByFilePath<T>(string fileName)
    {
        if(File.Exists(fileName) == false)
        {
            Debug.Log((string.Format("File({0}) does not exists", fileName)));
            return default(T);
        }
        //파싱까지 하려면 파일이 계속 잡혀있어야 하므로
        //메모리파서가 아니라 파일에 대한 스트림을 유지해야 함
        using(FileStream fstream = File.Open(fileName, FileMode.Open))
        using(StreamReader sr = new StreamReader(fstream, Encoding.UTF8))//버퍼 읽어서 스트링 리더로 넘김
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                return (T)ser.Deserialize(XmlReader.Create(sr));
            }
            catch(Exception err)
            {
                Debug.LogError(err.ToString());
            }
            finally
            {
                sr.Close();
                fstream.Close();
            }
        }

        return default(T);
    }

    /// <summary>
    /// ## 깊은 복사
    /// </summary>
    /// <param name="obj">복사할 원본 오브젝트</param>
    /// <returns></returns>
    public static object DeepCopy(object obj)
    {
        if (obj == null) return null;

        Type T = obj.GetType();

        // A struct's reference-type fields are shared with the original, not copied.
        if(T.IsValueType || T == typeof(string))
            return obj;
        
        // 원시 자료형의 Array형태인 개체는 Instance를 생성하지 못하고 Copy을 생성해 되돌려준다.
        if(T.IsArray)
        {
            Type elementType = T.GetElementType();
            Array array = obj as Array;
            // The clone is always one-dimensional, built from Length and a single index.
            Array clonedArray = Array.CreateInstance(elementType, array.Length);

            for(int i = 0 ; i < array.Length ; i++)
            {
                clonedArray.SetValue(DeepCopy(array.GetValue(i)), i);
            }

            return Convert.ChangeType(clonedArray, obj.GetType());
        }

        if(T.IsClass)
        {
            // Needs a public parameterless constructor; Activator throws otherwise. Only fields
            // declared on the runtime type are read, so base-class private fields are left at
            // their defaults.
            object clonedObj = Activator.CreateInstance(obj.GetType());
            FieldInfo[] filedInfoList = T.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach(FieldInfo fieldInfo in filedInfoList)
            {
                object fieldValue = fieldInfo.GetValue(obj);

                // Null fields are skipped and keep whatever the constructor assigned.
                if(fieldValue == null) continue;

                // Recursion has no cycle tracking; an object graph that refers back to itself
                // recurses without end.
                fieldInfo.SetValue(clonedObj, DeepCopy(fieldValue));
            }

            return clonedObj;
        }

        throw new ArgumentException("Unknown type");
    }
}
