-- Admin database mimenia: the tables that LanteRia.Pgsql.DAL.Admin.AdminDAL reads and writes.
CREATE TABLE account (id character varying PRIMARY KEY, name character varying, taxid character varying, address character varying,
    telphone character varying, bankno character varying, datestart date, standard character varying, enterpriseid character varying,
    manager character varying, no integer, deleted boolean);
CREATE TABLE accountstandard (id character varying PRIMARY KEY, name character varying, valid boolean, deleted boolean);
CREATE TABLE enterprisetype (id character varying PRIMARY KEY, name character varying);
CREATE TABLE userinfo (id character varying PRIMARY KEY, userid character varying, name character varying, password character varying,
    valid boolean, deleted boolean);
CREATE TABLE base_clerk (id character varying PRIMARY KEY, name character varying, sex boolean, birthday date, address character varying,
    telphone character varying, qq character varying, email character varying, idnumber character varying, memo character varying,
    deptid character varying, deleted boolean);
CREATE TABLE mnutree (id character varying PRIMARY KEY, name character varying, parentid character varying);
CREATE TABLE userright (userid character varying, id character varying, valid boolean, PRIMARY KEY (userid, id));
