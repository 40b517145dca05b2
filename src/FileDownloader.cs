/*
 * Downloads a remote file to a local path and can resume it. A HEAD request reads the total size
 * from Content-Length. The local file's current length becomes the start of a "bytes=N-" Range
 * request, and an append-mode DownloadHandlerFile adds the remaining bytes to the file.
 * CheckUnloadedRemotePackage only reports the fraction already on disk. The two
 * DownLoadRemotePackage overloads report progress either to a Slider and its child Text or through
 * callbacks. Once a single request has received chunkByteLimit bytes, it is aborted and the
 * coroutine starts itself again with StartCoroutine, so these methods must run as coroutines of
 * this component.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Events;
using System.Runtime.InteropServices.ComTypes;


public class FileDownloader : MonoBehaviour
{





    // 分片心跳
    private double chunkByteLimit = 1000000000;//当前分片下载的字节上限
    /// <summary>
    /// Set true on every frame a transfer is in flight and false when a download coroutine reaches
    /// its end. An aborted chunk's coroutine returns without clearing it and leaves that to the
    /// restarted one. An early HEAD failure never touches it.
    /// </summary>
    internal bool loading;//保证下载协程正常关闭,需要在上层管理


    /// <summary>
    /// 检查远程文件与本地文件的下载进度
    /// </summary>
    /// <param name="loadPath">file 地址</param>
    /// <param name="savePath">保存地址</param>
    /// <param name="ui">更新进度用的滚动条RectTransform</param>
    /// <param name="checkedAction">progress 进度 path保存地址 ui 传入</param>
    /// <returns></returns>
    public IEnumerator CheckUnloadedRemotePackage(string loadPath, string savePath, RectTransform ui, Action<float, string,RectTransform> checkedAction)
    {
        //检查远程是否更新
        UnityWebRequest headRequest = UnityWebRequest.Head(loadPath);
        // A HEAD request returns only headers, so the size is known without fetching the body.
        yield return headRequest.SendWebRequest();

        // Even when the HEAD request fails, the callback still runs, with progress 0, so the
        // caller gets an answer for this path either way.
        if (!string.IsNullOrEmpty(headRequest.error))
        {
            Debug.Log("获取不到资源文件." + headRequest.error);
            headRequest.Dispose();
            //加载完成回调 到SaveData
            if (checkedAction != null)
            {
                checkedAction(0, savePath, ui);
            }
            yield break;
        }
        // Total size in bytes. If the response has no Content-Length header, ulong.Parse throws
        // and the coroutine ends without calling back.
        ulong totalLength = ulong.Parse(headRequest.GetResponseHeader("Content-Length"));
        Debug.Log("获取大小" + totalLength.ToString());
        headRequest.Dispose();
        Debug.Log("savePath " + savePath);
        ulong fileLength;
        if (File.Exists(savePath))
        {
            FileInfo fi = new FileInfo(savePath);
            fileLength = (ulong)fi.Length;
        }
        else
        {
            fileLength = 0;
        }
        // Worked case: 250 bytes on disk of a 1000-byte file reports 0.25, and a missing file
        // reports 0. A local file as large as or larger than the remote one reports 1.
        if (fileLength < totalLength)
        {
            double progress = (double)fileLength / totalLength;
            if (checkedAction != null)
            {
                checkedAction((float)progress, savePath, ui);
            }
        }
        else
        {
            if (checkedAction != null)
            {
                checkedAction(1, savePath, ui);
            }
        }
    }
    /// <summary>
    ///  下载Pak，使用断点续传，当前分片下载的字节达到上限时会Abort下载，重新开始协程继续下载
    /// </summary>
    /// <param name="loadPath">remote地址</param>
    /// <param name="savePath">保存地址</param>
    /// <param name="sliderProgress">进度条</param>
    /// <param name="loadedAction">完成回调</param>
    /// <returns></returns>
    public IEnumerator DownLoadRemotePackage(string loadPath, string savePath, Slider sliderProgress, Action loadedAction)
    {
        UnityWebRequest headRequest = UnityWebRequest.Head(loadPath);
        yield return headRequest.SendWebRequest();

        // On a failed HEAD this overload only logs and ends; loadedAction is not called.
        if (!string.IsNullOrEmpty(headRequest.error))
        {
            Debug.LogError("下载出错：" + headRequest.error);
            headRequest.Dispose();
            yield break;
        }
        ulong totalLength = ulong.Parse(headRequest.GetResponseHeader("Content-Length"));
        Debug.Log("获取大小" + totalLength.ToString());
        headRequest.Dispose();
        UnityWebRequest Request = UnityWebRequest.Get(loadPath);
        // Append mode (second argument true) writes received bytes after what the file already
        // holds, which is what makes the Range request below resume correctly.
        Request.downloadHandler = new DownloadHandlerFile(savePath, true);
        ulong fileLength;
        if (File.Exists(savePath))
        {
            FileInfo fi = new FileInfo(savePath);
            fileLength = (ulong)fi.Length;
        }
        else
        {
            fileLength = 0;
        }
        // Asks for everything from fileLength to the end; a 400-byte partial file sends
        // "bytes=400-".
        Request.SetRequestHeader("Range", "bytes=" + fileLength.ToString() + "-");
        if (!string.IsNullOrEmpty(Request.error))
        {
            Debug.LogError("下载失败" + Request.error);
        }
        // The slider must have a Text among its children, which shows the rounded percentage.
        var percentText = sliderProgress.GetComponentInChildren<Text>();
        // When the file already holds at least totalLength bytes, the request is never sent and
        // its error stays empty. The code below then reports success at once.
        if (fileLength < totalLength)
        {
            // Sent without yielding on it, so the loop can poll the request each frame and move
            // the bar.
            Request.SendWebRequest();

            while (!Request.isDone)//未下载完
            {
                // Bytes of this request plus those already on disk: 400 on disk and 100 received
                // of 1000 gives 0.5, shown as 50%.
                double progress = (double)(Request.downloadedBytes + fileLength) / totalLength;
                sliderProgress.SetValueWithoutNotify((float)progress);
                
                percentText.text = Mathf.RoundToInt((float)(progress * 100)).ToString() + "%";
                // Checked once per frame, so a chunk may run slightly past the limit before it is
                // aborted.
                if (Request.downloadedBytes >= (ulong)chunkByteLimit)
                {
                    StopCoroutine("BreakpointResume");
                    Request.Abort();
                    if (!string.IsNullOrEmpty(Request.error))
                    {
                        
                        Debug.LogError("下载失败" + Request.error);
                    }
                    // The restarted download reads the grown file length, continues from there and
                    // reports the result; the aborted request is only released.
                    yield return StartCoroutine(DownLoadRemotePackage(loadPath, savePath, sliderProgress, loadedAction));
                    Request.Dispose();
                    yield break;
                }
                loading = true;
                // Waits one frame between polls.
                yield return null;
            }
        }

        // A transfer that ended with an error lands in the else branch: it is logged, no callback
        // runs, and the file keeps whatever was appended.
        if (string.IsNullOrEmpty(Request.error))
        {
            Debug.Log("下载成功" + savePath);
            percentText.text = "100%";
            if (loadedAction != null)
            {
                loadedAction();
            }
        }
        else
        {
            Debug.LogError("下载失败" + Request.error);
        }
        loading = false; // 下载完成注销
        Request.Dispose();
    }
    /// <summary>
    /// 重新下载文件，这是原本下载的延迟包
    /// </summary>
    /// <param name="loadPath"></param>
    /// <param name="savePath"></param>
    /// <param name="loadedAction">完成回调</param>
    /// <param name="_progress">进度回调</param>
    /// <param name="loadedFail">fail回调</param>
    /// <returns></returns>
    public IEnumerator DownLoadRemotePackage(string loadPath, string savePath, Action loadedAction,Action<float> _progress = null, Action<string> loadedFail = null)
    {

        // Follows the same resume-and-chunk flow as the Slider overload but reports through
        // callbacks. _progress gets fractions from 0 to 1, and loadedFail gets the error text of a
        // failed HEAD or transfer.
        UnityWebRequest headRequest = UnityWebRequest.Head(loadPath);
        yield return headRequest.SendWebRequest();

        if (!string.IsNullOrEmpty(headRequest.error))
        {
            Debug.LogError("获取不到资源文件");
            // Unlike the Slider overload, a failed HEAD is passed on to loadedFail.
            loadedFail?.Invoke(headRequest.error);
            headRequest.Dispose();
            yield break;
        }
        ulong totalLength = ulong.Parse(headRequest.GetResponseHeader("Content-Length"));
        Debug.Log("获取大小" + totalLength.ToString());
        headRequest.Dispose();
        UnityWebRequest Request = UnityWebRequest.Get(loadPath);
        Request.downloadHandler = new DownloadHandlerFile(savePath, true);
        ulong fileLength;
        if (File.Exists(savePath))
        {
            FileInfo fi = new FileInfo(savePath);
            fileLength = (ulong)fi.Length;
        }
        else
        {
            fileLength = 0;
        }
        Request.SetRequestHeader("Range", "bytes=" + fileLength.ToString() + "-");
        if (!string.IsNullOrEmpty(Request.error))
        {
            Debug.LogError("下载失败" + Request.error);
        }

        if (fileLength < totalLength)
        {
            Request.SendWebRequest();

            while (!Request.isDone)//未下载完
            {
                double progress = (double)(Request.downloadedBytes + fileLength) / totalLength;
                _progress?.Invoke((float)progress);
               
                if (Request.downloadedBytes >= (ulong)chunkByteLimit)
                {
                    StopCoroutine("BreakpointResume");
                    Request.Abort();
                    if (!string.IsNullOrEmpty(Request.error))
                    {
                        Debug.LogError("下载失败" + Request.error);

                    }
                    // The restarted coroutine gets the same callbacks, so completion or failure is
                    // reported once, by the chunk that ends the download.
                    yield return StartCoroutine(DownLoadRemotePackage(loadPath, savePath, loadedAction, _progress, loadedFail));
                    Request.Dispose();
                    yield break;
                }
                loading = true;
                yield return null;
            }
        }

        // _progress receives 1 on both outcomes, so a progress display always ends full; only
        // which of the other two callbacks runs tells success from failure.
        if (string.IsNullOrEmpty(Request.error))
        {
            Debug.Log("下载成功" + savePath);
            // 100%
            _progress?.Invoke(1f);
            if (loadedAction != null)
            {
                loadedAction();
            }
        }
        else
        {
            _progress?.Invoke(1f);
            loadedFail?.Invoke(Request.error);
        }
        loading = false; // 下载完成注销
        Request.Dispose();
    }
    /// <summary>
    /// 不负责IEnumerator的回收，交给StartCoroutine的返回值
    /// </summary>
    private void OnApplicationQuit()
    {
        // Also stops restarted chunk coroutines, since they were started on this same component.
        StopAllCoroutines();
    }


}
