using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace DocumentCaptureCore
{
    /// <summary>
    /// イベントを呼び出すメソッドを管理するクラス
    /// </summary>
    public static class ChannelMethods
    {
        //チャンネル名とメソッドのハンドラを保持する辞書
        private static Dictionary<string, EventHandler> methods = new Dictionary<string, EventHandler>();

        /// <summary>
        /// EventHandlerを追加する
        /// </summary>
        /// <param name="channelName">追加する呼び出し元チャンネル名</param>
        /// <param name="handler">追加するハンドラ</param>
        public static void AddMethod(string channelName, EventHandler handler)
        {
            // A second handler for the same name replaces the first rather than being combined
            // with it.
            methods[channelName] = handler;
        }

        /// <summary>
        /// イベントを呼び出す
        /// </summary>
        /// <param name="channelName">呼び出すチャンネル名</param>
        /// <param name="sender">呼び出し元のオブジェクト</param>
        /// <param name="e">イベント情報</param>
        public static void FireEvent(string channelName, object sender, EventArgs e)
        {
            if (methods.ContainsKey(channelName))
            {
                // A name with no handler is ignored silently; the handler runs synchronously
                // inside FireEvent.
                methods[channelName](sender, e);
            }
        }

        /// <summary>
        /// EventHandlerを削除する
        /// </summary>
        /// <param name="channelName">削除するチャンネル名</param>
        public static void RemoveMethod(string channelName)
        {
            if (methods.ContainsKey(channelName))
            {
                methods.Remove(channelName);
            }
        }
    }

    /// <summary>
    /// 永続的なリモートオブジェクト
    /// </summary>
    public sealed class JobChannel : MarshalByRefObject
    {
        /// <summary>
        /// The IPC port name is this prefix, an underscore and the port name; ClassName is the
        /// object URI under that port.
        /// </summary>
        public const string ChennelName = "DCU_JobRunner_IPC";
        public const string ClassName = "BullteinBoard";
        public const string RootPort = "DCU_RootPort";

        /// <summary>
        /// Held by the server's singleton; clients read and write it through their proxies.
        /// </summary>
        bool isRunning = false;

        public JobChannel()
        {
        }
        /// <summary>
        /// クライアントチャンネルを生成する。開始待機状態のサーバが
        /// ない場合は、nullを返す。
        /// </summary>
        /// <param name="portName">ポートの指定</param>
        /// <returns>クライアントチャンネル</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public static JobChannel CreateObject(string portName)
        {
            try
            {
                // サーバがなければ、例外が発生するためnull
                string url = "ipc://" + ChennelName + "_" + portName + "/" + ClassName;
                // GetObject only builds a proxy. Assigning ChannelName is the first remote call,
                // so with no server listening it throws and null is returned.
                JobChannel channel = (JobChannel)Activator.GetObject(typeof(JobChannel), url);
                channel.ChannelName = url;
                return channel;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
		
        /// <summary>
        /// 実行中スタートボタンを押すとTrueになる
        /// UIの状態を受け渡す用
        /// </summary>
        public bool IsRunning
        {
            get { return isRunning; }
            set { isRunning = value; }
        }

		/// <summary>
		/// 現在のデバイス名（ジョブ指示中のデバイス名を返す）
		/// </summary>
        public string CurrentDevice
        {
            get;
            set;
        }

        public string ChannelName
        {
            get;
            set;
        }

		/// <summary>
		/// ジョブ実行スタートメソッド UIとのやり取りを制御する
		/// </summary>
        public void Start()
        {
            // Runs in the server process, so it reaches the handler that process stored under this
            // instance's ChannelName; if there is none, nothing happens.
            ChannelMethods.FireEvent(ChannelName, this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// 開始待機状態のサーバクラス
    /// GC等で、オブジェクトが破棄されないように参照を保持しておくこと
    /// </summary>
    public sealed class JobChannelServer : IDisposable
    {
        IpcServerChannel servChannel = null;
        static IpcServerChannel appRootServer = null;
		
        /// <summary>
        /// サーバチャンネルの生成
        /// </summary>
        /// <param name="portName">ポート番号を指定する</param>
        /// <returns>生成したかどうか TrueならOK Falseなら既に起動中など</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public bool CreateServer(string portName)
        {
            // サーバーチャンネルを登録
            try
            {
                // servChannel is assigned before registration, so a later failure leaves it
                // non-null, and RemoveChannel then swallows the unregister error.
                servChannel = new IpcServerChannel("ipc server", JobChannel.ChennelName + "_" + portName); // .NET's default name; Mono's default "unix" clashes with the client channel
                ChannelServices.RegisterChannel(servChannel, Type.GetType("Mono.Runtime") == null); // Mono: true throws "not securable"

                //ネットワーク越しではなくプロセス内にオブジェクトを配置します
                RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(JobChannel), JobChannel.ClassName, WellKnownObjectMode.Singleton);

                // リースを無効化
                LifetimeServices.LeaseTime = TimeSpan.Zero;
                // Zero lease times keep the published singleton alive for the life of the
                // AppDomain instead of letting it expire when idle; these settings apply to the
                // whole AppDomain.
                LifetimeServices.RenewOnCallTime = TimeSpan.Zero;

            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
		
        /// <summary>
        /// ルートプロセスで起動時に立てておく常駐用のサーバチャンネル
        /// </summary>
        /// <param name="portName">JobChannel.RootProt固定</param>
        /// <returns>起動したかどうかを返す TrueならOK Falseなら既に起動中など</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public bool CreateAppRootServer(string portName)
        {
            // サーバーチャンネルを登録
            try
            {
                // The static field limits this to once per process: later calls return true
                // without creating anything, and Dispose never unregisters this channel.
                if (appRootServer == null)
                {
                    appRootServer = new IpcServerChannel("ipc server", JobChannel.ChennelName + "_" + portName); // .NET's default name; Mono's default "unix" clashes with the client channel
                    ChannelServices.RegisterChannel(appRootServer, Type.GetType("Mono.Runtime") == null); // Mono: true throws "not securable"

                    //ネットワーク越しではなくプロセス内にオブジェクトを配置します
                    RemotingConfiguration.RegisterWellKnownServiceType(
                        typeof(JobChannel), JobChannel.ClassName, WellKnownObjectMode.Singleton);

                    // リースを無効化
                    LifetimeServices.LeaseTime = TimeSpan.Zero;
                    LifetimeServices.RenewOnCallTime = TimeSpan.Zero;
                }
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// サーバチャンネルを削除する
        /// </summary>
        public void RemoveChannel()
        {
            try
            {
                // Errors from unregistering are swallowed and servChannel is left set; Dispose
                // clears it.
                if (servChannel != null) ChannelServices.UnregisterChannel(servChannel);
            }
            catch (System.Exception)
            {
            }
        }
		
        /// <summary>
        /// チャンネルのクリア
        /// </summary>
        public void Dispose()
        {
            RemoveChannel();
            servChannel = null;
        }
    }


    /// <summary>
    /// サーバからのメソッドを受け取るメッセージボックス
    /// </summary>
    public class ServerMethods
    {
        //サーバからのメッセージを受け取り処理するメソッド
        public static event EventHandler StartHandler = null;

        /// <summary>
        /// 外部からスタート指示を受け取ったとき
        /// </summary>
        public static void Start()
        {
            //登録されていればメソッドを呼び出す
            if (StartHandler != null) StartHandler(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// クライアントからの要求を処理するリモートクラス
    /// </summary>
    public sealed class JobChannelClient : IDisposable
    {
        /// <summary>
        /// Registered once per instance by TryConnect and unregistered by Dispose.
        /// </summary>
        private IpcClientChannel clientChannel;

        /// <summary>
        /// クライアントチャンネル生成
        /// </summary>
        /// <param name="portName">ポート番号を指定する</param>
        /// <returns>生成したかどうか TrueならOK Falseなら開始待機中のサーバーが見つからないなど</returns>
        public bool TryConnect(string portName)
        {
            // クライアントチャンネルを登録
            try
            {
                // The client channel is registered on the first call only; Dispose unregisters it.
                if (clientChannel == null)
                {
                    clientChannel = new IpcClientChannel();
                    ChannelServices.RegisterChannel(clientChannel, Type.GetType("Mono.Runtime") == null); // Mono: true throws "not securable"
                }
                // Well-known client registration is per AppDomain: once JobChannel is mapped,
                // later calls keep the first URL whatever portName they pass.
                WellKnownClientTypeEntry entry = RemotingConfiguration.IsWellKnownClientType(typeof(JobChannel));
                if (entry == null || entry.ObjectType != typeof(JobChannel))
                {
                    RemotingConfiguration.RegisterWellKnownClientType(
                        typeof(JobChannel),
                        "ipc://" + JobChannel.ChennelName + "_" + portName + "/" + JobChannel.ClassName);
                }

                // 呼び出し、存在しなければ例外
                JobChannel channel = new JobChannel(); 
				// With JobChannel registered as a well-known client type, new returns a proxy to
				// the server's singleton, and reading IsRunning is the remote call that throws if
				// no server answers.
				return channel.IsRunning;
            }
            catch (System.Exception)
            {
            }
			// False covers both a missing server and a server whose IsRunning is false.
			return false;
        }


        //チャンネルのクリア
        public void Dispose()
        {
            try
            {
                // Unregister errors are swallowed; if one occurs, clientChannel stays set because
                // the throw skips the next line.
                if (clientChannel != null) ChannelServices.UnregisterChannel(clientChannel);
                clientChannel = null;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
